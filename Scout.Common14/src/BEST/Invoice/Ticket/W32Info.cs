/*
 * Local-file counterpart of a ticket, which fixes the object type to ticket and the shape to the
 * BEST invoice shape name before passing the rest to the base class.
 */
using System;
using System.IO;

namespace Scout.Common14.BEST.Invoice.Ticket
{
    public class W32Info :
        Scout.Common14.Aws.W32Info
    {
        public W32Info(string bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId,
            FileInfo file, string fileHash) :
            base("ticket", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId,
                objectGroupId, file, fileHash)
        {
        }
    }
}
