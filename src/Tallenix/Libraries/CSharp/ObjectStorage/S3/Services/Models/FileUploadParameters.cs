/*
 * Upload settings that also carry the bytes to upload; the parameterless form starts with an empty
 * array rather than null.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

public class FileUploadParameters : UploadParameters
{
    public FileUploadParameters()
    {
        Content = Array.Empty<byte>();
    }

    public FileUploadParameters(byte[] content, UploadParameters parameters) : base(parameters)
    {
        Content = content;
    }

    public byte[] Content { get; set; }
}
