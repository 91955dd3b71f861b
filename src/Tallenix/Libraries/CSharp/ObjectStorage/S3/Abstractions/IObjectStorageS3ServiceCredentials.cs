/*
 * Lists the settings an S3 object storage service connects with: host, TLS flag, access and secret
 * keys, default bucket.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;

public interface IObjectStorageS3ServiceCredentials
{
    string Host { get; }
    bool Ssl { get; }
    string AccessKey { get; }
    string SecretKey { get; }
    ObjectStorageS3BucketName DefaultBucket { get; }
}
