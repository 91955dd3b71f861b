/*
 * Read-only connection settings: endpoint, SSL switch, credentials and the bucket used when an
 * upload names none.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions
{
    public interface IObjectStorageS3ServiceOptions
    {
        string Host { get; }
        bool Ssl { get; }
        string AccessKey { get; }
        string SecretKey { get; }
        ObjectStorageS3BucketName DefaultBucket { get; }
    }
}
