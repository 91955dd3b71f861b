/*
 * Mutable implementation of the credentials interface that the registration callback fills;
 * properties left unset stay null, false or default.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;

public class ObjectStorageS3ServiceCredentials : IObjectStorageS3ServiceCredentials
{
	public string Host { get; set; }
	public bool Ssl { get; set; }

	public string AccessKey { get; set; }
	public string SecretKey { get; set; }

	public ObjectStorageS3BucketName DefaultBucket { get; set; }
}
