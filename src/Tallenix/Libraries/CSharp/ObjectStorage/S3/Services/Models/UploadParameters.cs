/*
 * Optional settings for one upload, each starting unset. A null bucket selects the default bucket,
 * a blank name gets a random GUID, and a blank directory means the bucket root.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

public class UploadParameters
{
    public UploadParameters()
    {
        Bucket = default;
        FileName = null;
        DirectoryInBucket = null;
        FileLifetime = default;
        GenerateUrl = false;
        UrlLifetime = default;
    }

    /// <summary>
    /// Copies every field one by one; FileUploadParameters uses it to take over existing settings.
    /// </summary>
    public UploadParameters(UploadParameters parameters)
    {
        Bucket = parameters.Bucket;
        FileName = parameters.FileName;
        DirectoryInBucket = parameters.DirectoryInBucket;
        FileLifetime = parameters.FileLifetime;
        GenerateUrl = parameters.GenerateUrl;
        UrlLifetime = parameters.UrlLifetime;
    }

    public ObjectStorageS3BucketName? Bucket { get; set; }
    public string? FileName { get; set; }
    public string? DirectoryInBucket { get; set; }
    public TimeSpan? FileLifetime { get; set; }
    public bool GenerateUrl { get; set; }
    /// <summary>
    /// Null means the presigned URL expires after one hour.
    /// </summary>
    public TimeSpan? UrlLifetime { get; set; }
}
