/*
 * Outcome of an upload: success flag, bucket, stored key and optional presigned URL. Fail yields a
 * new empty failure on each access, and Success fills in the bucket and key.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

public class FileUploadResult
{
	public FileUploadResult()
	{
		IsSuccess = false;
		Url = null;
	}

	public FileUploadResult(bool isSuccess, ObjectStorageS3BucketName? bucket = default, string? fileName = null) : this()
	{
		IsSuccess = isSuccess;
		Bucket = bucket;
		FileName = fileName;
	}

	public bool IsSuccess { get; set; }

	public ObjectStorageS3BucketName? Bucket { get; set; }

	/// <summary>
	/// Holds the full key, including any directory prefix.
	/// </summary>
	public string? FileName { get; set; }

	public string? Url { get; set; }

	public bool IsFail => !IsSuccess;

	public static FileUploadResult Fail => new();
	public static FileUploadResult Success(ObjectStorageS3BucketName bucket, string fileName) => new(true, bucket, fileName);
}
