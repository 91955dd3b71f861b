/*
 * Adds convenience overloads over the storage service. One builds UploadParameters from loose
 * arguments before the generic upload. The other two wrap a raw bucket string before the typed get
 * calls. These helpers take no directory, so the key is the file name alone.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;
using Newtonsoft.Json;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;

public static class IObjectStorageS3ServiceExtensions
{
    // object
    public static async Task<FileUploadResult> UploadAsync<T>(this IObjectStorageS3Service service,
        T @object,
        ObjectStorageS3BucketName bucket,
        string filename,
        TimeSpan? fileExpirationDate = default,
        bool generateUrl = false,
        TimeSpan? urlExpirationDate = default)
        where T : class
    {
        // The TimeSpan arguments are lifetimes counted from upload time; null leaves the object
        // without an expiry entry and gives a requested link one hour.
        var parameters = new UploadParameters
        {
            Bucket = bucket,
            FileName = filename,
            FileLifetime = fileExpirationDate,
            GenerateUrl = generateUrl,
            UrlLifetime = urlExpirationDate
        };
        return await service.UploadAsync<T>(@object, parameters);
    }

    public static Task<byte[]> GetAsync(this IObjectStorageS3Service service, string rawBucket, string fileName)
    {
        var bucket = new ObjectStorageS3BucketName(rawBucket);
        return service.GetAsync(bucket, fileName);
    }

    public static Task<T?> GetAsync<T>(this IObjectStorageS3Service service, string rawBucket, string fileName) where T : class
    {
        var bucket = new ObjectStorageS3BucketName(rawBucket);
        return service.GetAsync<T>(bucket, fileName);
    }
}
