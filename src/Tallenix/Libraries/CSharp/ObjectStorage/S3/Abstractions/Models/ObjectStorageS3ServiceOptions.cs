/*
 * Mutable settings the options system fills through Configure actions; the factory reads one
 * instance per registered name.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

public class ObjectStorageS3ServiceOptions : IObjectStorageS3ServiceOptions
{
    public string Host { get; set; }
    public bool Ssl { get; set; }
    public string AccessKey { get; set; }
    public string SecretKey { get; set; }
    public ObjectStorageS3BucketName DefaultBucket { get; set; }
}
