/*
 * Describes an object stored in S3: its bucket, optional identifying Guids, type, shape, name and
 * hash, the matching local file with its path, times and hash, the object keys derived from these,
 * and a map of string metadata.
 */
using System;
using System.Collections.Generic;

namespace Scout.Common14.Aws
{
  /// <summary>
  /// interface permettant de sérialiser en S3
  /// 1) un fichier
  /// 2) un hash
  /// 3) quelques métas
  /// </summary>
  public interface IInfo
  {
    string BucketName { get; }
    Guid? ObjectContextId { get; }
    Guid? ObjectWorkspaceId { get; }
    Guid? ObjectId { get; }
    Guid? ObjectGroupId { get; }
    string ObjectType { get; }
    string ObjectShape { get; }
    string ObjectName { get; }
    string ObjectHash { get; }
    string ObjectFullName { get; }
    string FilePath { get; }
    string FileFullName { get; }
    string FileName { get; }
    DateTime? FileCreationTime { get; }
    DateTime? FileLastWriteTime { get; }
    string FileHash { get; }

    string AwsObjectKey { get; }
    string AwsObjectKeyBucketless { get; }
    /// <summary>
    /// Upload turns this map into S3 metadata with ToAwsMetas before sending.
    /// </summary>
    Dictionary<string, string> Metas { get; }
  }
}
