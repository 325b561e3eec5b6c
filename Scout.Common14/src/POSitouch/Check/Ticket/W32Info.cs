/*
 * Local-file record for the "ticket" kind with Constants.ShapeName, passing bucket, ids, file and
 * hash straight to the shared W32Info base; unlike the artefact version it has no upload method.
 */
using System;
using System.IO;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SQS;
using Amazon.SQS.Model;
using Amazon.SQS.Util;
using Scout.Common14.Aws;

namespace Scout.Common14.POSitouch.Check.Ticket
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(string bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, string fileHash) : base("ticket", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash)
        {
        }
    }
}
