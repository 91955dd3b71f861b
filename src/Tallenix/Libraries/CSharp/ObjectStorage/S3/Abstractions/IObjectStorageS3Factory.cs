/*
 * Builds or returns the storage service set up under a given name.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;

public interface IObjectStorageS3Factory : IDisposable
{
    IObjectStorageS3Service Create(string name);
}
