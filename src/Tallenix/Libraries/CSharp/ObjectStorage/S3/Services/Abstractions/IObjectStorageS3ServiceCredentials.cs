/*
 * Read-only connection settings: the endpoint, whether to use HTTPS, the access key pair, and the
 * bucket used when an upload names none.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

public interface IObjectStorageS3ServiceCredentials
{
	string Host { get; }
	bool Ssl { get; }

	string AccessKey { get; }
	string SecretKey { get; }

	ObjectStorageS3BucketName DefaultBucket { get; }
}
