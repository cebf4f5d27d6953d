// Stand-in for the Aliyun.OSS SDK (object storage client; no registry serves it).
// Objects are kept on local disk, one folder per bucket, keys as relative paths. The root folder is
// the endpoint when that is a local path, else <temp>/aliyun-oss.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    /// <summary>
    /// Here the error code, such as NoSuchKey or InvalidBucketName, is only the start of the
    /// message text; the SDK's OssException carries it in a separate ErrorCode property.
    /// </summary>
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}

namespace Aliyun.OSS
{
    public interface IOss
    {
        PutObjectResult PutObject(string bucketName, string key, Stream content);
        PutObjectResult PutObject(string bucketName, string key, string fileToUpload);
        OssObject GetObject(GetObjectRequest getObjectRequest);
        void GetObject(GetObjectRequest getObjectRequest, Stream output);
        ObjectMetadata GetObjectMetadata(string bucketName, string key);
        void DeleteObject(string bucketName, string key);
        bool DoesObjectExist(string bucketName, string key);
        ObjectListing ListObjects(ListObjectsRequest listObjectsRequest);
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }
        public string Key { get; }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }
        public string Prefix { get; set; }
        /// <summary>At most this many keys (default 100, at most 1000).</summary>
        public int? MaxKeys { get; set; }
    }

    public class PutObjectResult
    {
        public HttpStatusCode HttpStatusCode { get; internal set; }
    }

    public class OssObject
    {
        public Stream Content { get; internal set; }
    }

    public class ObjectMetadata
    {
        public long ContentLength { get; internal set; }
        public DateTime LastModified { get; internal set; }
        /// <summary>Upper-case hex MD5 of the content.</summary>
        public string ETag { get; internal set; }
    }

    public class Owner
    {
        public string DisplayName { get; internal set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; internal set; }
        public Owner Owner { get; internal set; }
        public DateTime LastModified { get; internal set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; internal set; }
    }

    public class OssClient : IOss
    {
        private readonly string root;
        private readonly string accessKeyId;

        /// <summary>
        /// The secret is ignored and nothing goes over the network; the SDK client signs each
        /// request with the secret, while this one only reads and writes local files.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            if (!string.IsNullOrEmpty(endpoint) && endpoint.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                endpoint = new Uri(endpoint).LocalPath;
            }
            root = !string.IsNullOrEmpty(endpoint) && Path.IsPathRooted(endpoint)
                ? endpoint
                : Path.Combine(Path.GetTempPath(), "aliyun-oss");
            this.accessKeyId = accessKeyId;
        }

        private string BucketPath(string bucketName)
        {
            // Any non-empty name without slashes, other than . and .., is accepted here, unlike
            // OSS, where bucket names must be 3 to 63 lower-case letters, digits and hyphens.
            if (string.IsNullOrEmpty(bucketName) || bucketName.IndexOfAny(new[] { '/', '\\' }) >= 0 || bucketName == "." || bucketName == "..")
            {
                throw new OssException("InvalidBucketName: " + bucketName);
            }
            return Path.Combine(root, bucketName);
        }

        private string ObjectPath(string bucketName, string key)
        {
            var parts = (key ?? "").Split('/');
            if (string.IsNullOrEmpty(key) || parts.Any(p => p == "." || p == ".." || p.Contains('\\')))
            {
                throw new OssException("InvalidObjectName: " + key);
            }
            return Path.Combine(new[] { BucketPath(bucketName) }.Concat(parts).ToArray());
        }

        private string ExistingObjectPath(string bucketName, string key)
        {
            var path = ObjectPath(bucketName, key);
            if (!File.Exists(path))
            {
                throw new OssException("NoSuchKey: the object '" + key + "' does not exist in bucket '" + bucketName + "'.");
            }
            return path;
        }

        /// <summary>Stores the stream's remaining content; an existing object is replaced whole.</summary>
        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            var path = ObjectPath(bucketName, key);
            var temp = Path.Combine(root, ".uploads", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(temp));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
            {
                content.CopyTo(file);
            }
            File.Move(temp, path, true);
            // Only the status code is set; the SDK's result also reports the stored object's ETag.
            return new PutObjectResult { HttpStatusCode = HttpStatusCode.OK };
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var file = new FileStream(fileToUpload, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return PutObject(bucketName, key, file);
            }
        }

        /// <summary>The content is an open file stream; the caller disposes it.</summary>
        public OssObject GetObject(GetObjectRequest getObjectRequest)
        {
            var path = ExistingObjectPath(getObjectRequest.BucketName, getObjectRequest.Key);
            return new OssObject { Content = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete) };
        }

        /// <summary>Writes the content to the output, which is left where the write ends.</summary>
        public void GetObject(GetObjectRequest getObjectRequest, Stream output)
        {
            using (var content = GetObject(getObjectRequest).Content)
            {
                content.CopyTo(output);
            }
        }

        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            var info = new FileInfo(ExistingObjectPath(bucketName, key));
            using (var file = info.OpenRead())
            {
                return new ObjectMetadata
                {
                    ContentLength = info.Length,
                    LastModified = info.LastWriteTime,
                    ETag = Convert.ToHexString(MD5.HashData(file))
                };
            }
        }

        /// <summary>Deleting a missing object succeeds; emptied folders are removed.</summary>
        public void DeleteObject(string bucketName, string key)
        {
            var path = ObjectPath(bucketName, key);
            File.Delete(path);
            var bucket = Path.GetFullPath(BucketPath(bucketName));
            for (var dir = Path.GetDirectoryName(path); Directory.Exists(dir) && Path.GetFullPath(dir) != bucket && !Directory.EnumerateFileSystemEntries(dir).Any(); dir = Path.GetDirectoryName(dir))
            {
                Directory.Delete(dir);
            }
        }

        public bool DoesObjectExist(string bucketName, string key) => File.Exists(ObjectPath(bucketName, key));

        /// <summary>Keys starting with the prefix, in byte order, at most MaxKeys of them.</summary>
        public ObjectListing ListObjects(ListObjectsRequest listObjectsRequest)
        {
            var bucket = BucketPath(listObjectsRequest.BucketName);
            var prefix = listObjectsRequest.Prefix ?? "";
            var max = Math.Min(listObjectsRequest.MaxKeys ?? 100, 1000);
            // No marker or delimiter is honoured and no truncation flag or next marker is
            // returned, so only the first page of a listing can be reached, unlike the SDK.
            var files = Directory.Exists(bucket) ? Directory.EnumerateFiles(bucket, "*", SearchOption.AllDirectories) : Enumerable.Empty<string>();
            var summaries = files
                .Select(f => new { File = f, Key = Path.GetRelativePath(bucket, f).Replace(Path.DirectorySeparatorChar, '/') })
                .Where(f => f.Key.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(f => f.Key, StringComparer.Ordinal)
                .Take(max)
                .Select(f => new OssObjectSummary
                {
                    Key = f.Key,
                    Owner = new Owner { DisplayName = accessKeyId ?? "" },
                    LastModified = File.GetLastWriteTime(f.File)
                })
                .ToList();
            return new ObjectListing { ObjectSummaries = summaries };
        }
    }
}
