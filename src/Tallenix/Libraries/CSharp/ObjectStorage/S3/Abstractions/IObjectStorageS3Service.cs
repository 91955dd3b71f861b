/*
 * Declares the storage operations: uploads from bytes, from a parameters object carrying its
 * content, or from an object serialized to JSON; downloads as bytes, as deserialized JSON or as a
 * live stream; and removal. Get, stream and remove take the full key, such as the one an upload
 * returns.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;
using Newtonsoft.Json;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions
{
    public interface IObjectStorageS3Service : IDisposable
    {
        Task<FileUploadResult> UploadAsync(byte[] content, UploadParameters parameters);
        Task<FileUploadResult> UploadAsync(FileUploadParameters parameters);

        Task<FileUploadResult> UploadAsync<T>(T @object, UploadParameters parameters, JsonSerializerSettings settings=null)
            where T : class;
        
        Task<byte[]> GetAsync(ObjectStorageS3BucketName bucket, string fileName);
        Task<T?> GetAsync<T>(ObjectStorageS3BucketName bucket, string fileName)
            where T : class;

        Task<Stream> GetStreamAsync(ObjectStorageS3BucketName bucket, string fileName, CancellationToken cancellationToken = default);

        Task<bool> RemoveAsync(ObjectStorageS3BucketName bucket, string fileName);
    }
}
