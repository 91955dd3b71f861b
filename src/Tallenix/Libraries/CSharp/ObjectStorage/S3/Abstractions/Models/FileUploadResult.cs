/*
 * Outcome of an upload. Fail carries no bucket or name, and Success carries the bucket and the
 * full stored key. Url stays null unless the service fills it after building a link. A
 * default-constructed value also reads as failed.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

public struct FileUploadResult
{
    internal FileUploadResult(bool isSuccess, ObjectStorageS3BucketName? bucket=null, string fileName = null)
    {
        IsSuccess = isSuccess;
        Bucket = bucket;
        FileName = fileName;
    }

    public bool IsSuccess { get; init; }
    public bool IsFail => !IsSuccess;

    public ObjectStorageS3BucketName? Bucket { get; init; }
    public string FileName { get; init; }
    public string Url { get; set; }

    public static FileUploadResult Fail => new (isSuccess:false);

    public static FileUploadResult Success(ObjectStorageS3BucketName bucket, string fileName)
    {
        return new FileUploadResult(isSuccess: true, bucket, fileName);
    }
}
