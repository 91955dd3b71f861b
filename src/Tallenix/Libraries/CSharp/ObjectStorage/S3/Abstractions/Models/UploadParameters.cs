/*
 * Per-upload settings read by the service. A null Bucket falls back to the configured default, and
 * a blank FileName becomes a new GUID. A blank Directory places the object at the bucket root.
 * FileLifetime adds an expiry metadata entry, and UrlLifetime sets a requested link's lifetime,
 * which is one hour when null.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models
{
    public class UploadParameters
    {
        public UploadParameters()
        {
            Bucket = default;
            Directory = default;
            FileName = default;
            FileLifetime = default;
            GenerateUrl = default;
            UrlLifetime = default;
        }

        public UploadParameters(UploadParameters parameters)
        {
            Bucket = parameters.Bucket;
            Directory = parameters.Directory;
            FileName = parameters.FileName;
            FileLifetime = parameters.FileLifetime;
            GenerateUrl = parameters.GenerateUrl;
            UrlLifetime = parameters.UrlLifetime;
        }

        public ObjectStorageS3BucketName? Bucket { get; set; }
        public string? Directory { get; set; }
        public string? FileName { get; set; }
        public TimeSpan? FileLifetime { get; set; }
        public bool GenerateUrl { get; set; }
        public TimeSpan? UrlLifetime { get; set; }
    }
}
