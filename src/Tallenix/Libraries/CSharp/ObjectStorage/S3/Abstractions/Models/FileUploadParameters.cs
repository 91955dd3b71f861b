/*
 * Upload parameters that also carry the bytes; the default constructor starts with an empty array,
 * and the other copies every base setting.
 */
namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models
{
    public class FileUploadParameters : UploadParameters
    {
        public FileUploadParameters()
        {
            Content = Array.Empty<byte>();
        }

        public FileUploadParameters(byte[] content, UploadParameters parameters)
            : base(parameters)
        {
            Content = content;
        }

        public byte[] Content { get; set; }
    }
}
