/*
 * Gathers upload options into an UploadParameters object and forwards it, with the object, to the
 * service's own upload method.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

public static class ObjectStorageS3ServiceExtensions
{
    public static async Task<FileUploadResult> UploadAsync<T>(
        IObjectStorageS3Service service,
        T @object,
        ObjectStorageS3BucketName bucket,
        string filename,
        TimeSpan? fileExpirationDate = default,
        bool generateUrl = false,
        TimeSpan? urlExpirationDate = default)
        where T : class
    {
        // Both lifetimes stay null unless given, and GenerateUrl defaults to false, so a plain
        // call requests no URL.
        UploadParameters parameters = new()
        {
            Bucket = bucket,
            FileName = filename,
            FileLifetime = fileExpirationDate,
            GenerateUrl = generateUrl,
            UrlLifetime = urlExpirationDate,
        };

        return await service.UploadAsync(@object, parameters);
    }
}
