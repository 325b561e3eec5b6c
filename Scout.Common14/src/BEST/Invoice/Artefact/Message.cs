/*
 * Plain data carrier naming an object by bucket, key, group and shape.
 */
using System;

namespace Scout.Common14.BEST.Invoice.Artefact
{
  public class Message
  {
    public string BucketName { get; set; }
    public Guid GroupId { get; set; }
    public string ObjectKey { get; set; }
    public string Shape { get; set; }
  }
}
