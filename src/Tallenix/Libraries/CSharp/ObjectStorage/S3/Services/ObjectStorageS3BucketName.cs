/*
 * Wraps a bucket name string; a default instance holds a null Value.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;

public readonly struct ObjectStorageS3BucketName
{
	public ObjectStorageS3BucketName(string name)
	{
		Value = name;
	}

	public string Value { get; }
}
