/*
 * Plain property bag pairing a bucket name and object key with a group id and a shape string.
 */
using System;

namespace Scout.Common14.POSitouch.Archive.Artefact
{
    public class Message
    {
        public string BucketName { get; set; }
        public Guid GroupId { get; set; }
        public string ObjectKey { get; set; }
        public string Shape { get; set; }
    }
}
