/*
 * Plain data holder that names an archived object by bucket, object key, group id and shape.
 */
using System;

namespace Scout.Common14.Micros.Archive.Artefact
{
    public class Message
    {
        public string BucketName { get; set; }
        public Guid GroupId { get; set; }
        public string ObjectKey { get; set; }
        public string Shape { get; set; }
    }
}
