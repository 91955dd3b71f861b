/*
 * Declares the storage service contract, together with convenience extensions that build its
 * arguments. The upload extension packs loose arguments into UploadParameters, and the get
 * extensions wrap a raw string into a bucket name.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

public static class IObjectStorageS3ServiceExtensions
{
    /// <summary>
    /// Both expiration arguments are durations, not points in time; they map to FileLifetime and
    /// UrlLifetime.
    /// </summary>
    public static async Task<FileUploadResult> UploadAsync<T>(
        this IObjectStorageS3Service service,
        T @object,
        ObjectStorageS3BucketName bucket,
        string filename,
        TimeSpan? fileExpirationDate = default,
        bool generateUrl = false,
        TimeSpan? urlExpirationDate = default
    )
    where T : class
    {
        // DirectoryInBucket stays null, so uploads through this helper land at the bucket root.
        var parameters = new UploadParameters()
        {
            Bucket = bucket,
            FileName = filename,
            FileLifetime = fileExpirationDate,
            GenerateUrl = generateUrl,
            UrlLifetime = urlExpirationDate,
        };
        return await service.UploadAsync(@object, parameters);
    }

    public static Task<byte[]> GetAsync(this IObjectStorageS3Service service, string rawBucket, string fileName)
    {
        var bucket = new ObjectStorageS3BucketName(rawBucket);
        return service.GetAsync(bucket, fileName);
    }

    public static Task<T> GetAsync<T>(this IObjectStorageS3Service service, string rawBucket, string fileName) where T : class
    {
        var bucket = new ObjectStorageS3BucketName(rawBucket);
        return service.GetAsync<T>(bucket, fileName);
    }

}

/// <summary>
/// For get and remove, fileName is the full object key, as returned in FileUploadResult.FileName.
/// </summary>
public interface IObjectStorageS3Service
{
    Task<FileUploadResult> UploadAsync(byte[] content, UploadParameters parameters);
    Task<FileUploadResult> UploadAsync<T>(T @object, UploadParameters parameters) where T : class;
    Task<FileUploadResult> UploadAsync(FileUploadParameters parameters);


    Task<byte[]> GetAsync(ObjectStorageS3BucketName bucket, string fileName);
    Task<T> GetAsync<T>(ObjectStorageS3BucketName bucket, string fileName) where T: class;
    Task<bool> RemoveAsync(ObjectStorageS3BucketName bucket, string fileName);
}
