/*
 * Wraps a bucket name string; a default value holds a null name.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

public readonly struct ObjectStorageS3BucketName
{
    public ObjectStorageS3BucketName(string value)
    {
        Value = value;
    }

    public string Value { get; }
}
