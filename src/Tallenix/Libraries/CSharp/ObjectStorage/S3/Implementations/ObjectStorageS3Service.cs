/*
 * Implements storage operations against an S3-compatible endpoint through the AWS SDK, using one
 * client built from the options at construction. Uploads resolve bucket, key and directory and
 * create a missing bucket. They send the bytes through a transfer utility and can attach a
 * pre-signed link. Upload failures are logged, reported and returned as Fail, while download and
 * removal failures are logged, reported and rethrown wrapped. The JSON overloads convert through
 * UTF-8 around the byte calls.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.Text;
using Cyvatra.Libraries.CSharp.Extensions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Implementations
{
    internal sealed class ObjectStorageS3Service : IObjectStorageS3Service
    {
        #region static

        private static readonly string _tag = typeof(ObjectStorageS3Service).GetTag();

        #endregion 
        #region constructor

        public ObjectStorageS3Service(IObjectStorageS3ServiceOptions options, ILogger<ObjectStorageS3Service> logger, IBugReporter reporter)
        {
            _options = options;
            _logger = logger;
            _reporter = reporter;
            // The client lives as long as this service, so each named service opens one client and
            // reuses it for every call.
            _client = CreateClient(_options);
            _encoding = Encoding.UTF8;
            // Every operation is an explicit interface implementation, so calls between them go
            // through this interface-typed reference.
            self = this;
        }

        ~ObjectStorageS3Service()
        {
            Dispose(false);
        }

        #endregion
        #region upload

        async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync(byte[] content, UploadParameters parameters)
        {
            try
            {
                ObjectStorageS3BucketName bucket = parameters.Bucket ?? _options.DefaultBucket;

                string fileName = parameters.FileName;
                if(string.IsNullOrWhiteSpace(fileName))
                {
                    // A blank name becomes a GUID string, giving the upload a fresh key.
                    fileName = Guid.NewGuid().ToString();
                }

                string directoryInBucket = parameters.Directory;
                if(string.IsNullOrWhiteSpace(directoryInBucket))
                {
                    // Null or whitespace-only directories become empty, which BuildFileName treats
                    // as the bucket root.
                    directoryInBucket = string.Empty;
                }

                // ensure that this bucket is exist
                await EnsureCreatedBucketAsync(_client, bucket);

                FileUploadResult result = await UploadAsync(_client, content, bucket, fileName, directoryInBucket, parameters.FileLifetime);
                // The link is built after the upload; if building it throws, the catch below
                // returns Fail although the object was stored.
                if(parameters.GenerateUrl) result.Url = GenerateUrl(_client, bucket, fileName, directoryInBucket, parameters.UrlLifetime);
                return result;
            }
            catch(Exception exception)
            {
                // Upload failures are not rethrown; the caller sees only IsFail.
                _logger.LogError(exception, "File upload error.");
                await _reporter.ProcessExceptionAsync(_tag, exception, "File upload error.");
            }
            return FileUploadResult.Fail;
        }
        async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync<T>(T @object, UploadParameters parameters, JsonSerializerSettings? settings)
        {
            // This check is outside any try block, so a null object throws to the caller instead
            // of returning Fail.
            if(@object is null) throw new ArgumentNullException(nameof(@object));

            settings ??= new JsonSerializerSettings();
            string asString = JsonConvert.SerializeObject(@object, settings);

            // UTF-8 here matches the decoding in the generic GetAsync.
            byte[] bytes = _encoding.GetBytes(asString);

            return await self.UploadAsync(bytes, parameters);
        }
        async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync(FileUploadParameters parameters)
        {
            return await self.UploadAsync(parameters.Content, parameters);
        }

        #endregion
        #region get

        async Task<byte[]> IObjectStorageS3Service.GetAsync(ObjectStorageS3BucketName bucket, string fileName)
        {
            try
            {
                var request = new GetObjectRequest
                {
                    BucketName = bucket.Value,
                    Key = fileName
                };

                // The whole object is buffered in memory before returning; GetStreamAsync avoids
                // that buffering.
                GetObjectResponse response = await _client.GetObjectAsync(request);
                using var memoryStream = new MemoryStream();
                using(Stream responseStream = response.ResponseStream)
                {
                    responseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch(Exception exception)
            {
                _logger.LogError(exception, "File download error.");
                await _reporter.ProcessExceptionAsync(_tag, exception, "File download error.");
                // Download failures, such as a missing key, are rethrown as a plain Exception with
                // the SDK error as the inner exception.
                throw new Exception(message: "File download error.", innerException: exception);
            }
        }
        async Task<T?> IObjectStorageS3Service.GetAsync<T>(ObjectStorageS3BucketName bucket, string fileName)
            where T : class
        {
            byte[] bytes = await self.GetAsync(bucket, fileName);
            string asString = _encoding.GetString(bytes);
            // A stored JSON null deserializes to null, hence the nullable result; invalid JSON
            // throws from the deserializer unwrapped.
            return JsonConvert.DeserializeObject<T>(asString);
        }

        async Task<Stream> IObjectStorageS3Service.GetStreamAsync(ObjectStorageS3BucketName bucket, string fileName, CancellationToken cancellationToken)
        {
            try
            {
                var request = new GetObjectRequest
                {
                    BucketName = bucket.Value,
                    Key = fileName
                };

                GetObjectResponse response = await _client.GetObjectAsync(request, cancellationToken);
                // The response stream is returned unread; the caller owns it and must dispose it.
                return response.ResponseStream;
            }
            catch(Exception exception)
            {
                _logger.LogError(exception, "File download as a stream fail.");
                await _reporter.ProcessExceptionAsync(_tag, exception, "File download as a stream fail.");
                throw new Exception(message: "File download as a stream fail.", innerException: exception);
            }
        }

        #endregion

        #region remove

        async Task<bool> IObjectStorageS3Service.RemoveAsync(ObjectStorageS3BucketName bucket, string fileName)
        {
            try
            {
                var request = new DeleteObjectRequest
                {
                    BucketName = bucket.Value,
                    Key = fileName
                };

                await _client.DeleteObjectAsync(request);
                // Success returns true and failures throw, so this never returns false.
                return true;
            }
            catch(Exception exception)
            {
                _logger.LogError(exception, "File deleted error.");
                await _reporter.ProcessExceptionAsync(_tag, exception, "File deleted error.");
                throw new Exception(message: "File deleted error.", innerException: exception);
            }
        }

        #endregion
        #region dispose

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag lets both the factory and the container dispose the same instance without
            // disposing the client twice.
            if(_isDisposed) return;

            if(disposing)
            {
                _client
                    ?.Dispose();
            }

            _isDisposed = true;
        }

        #endregion

        private async static Task EnsureCreatedBucketAsync(IAmazonS3 client, ObjectStorageS3BucketName bucketName)
        {
            // Each upload lists all buckets and compares names exactly, costing one list request
            // per upload plus a create request when the bucket is missing.
            ListBucketsResponse list = await client.ListBucketsAsync();
            bool isFound = list.Buckets.Any (b => b.BucketName == bucketName.Value);
            if(isFound)
            {
                return;
            }

            var request = new PutBucketRequest
            {
                BucketName = bucketName.Value
            };

            await client.PutBucketAsync(request);
        }

        private static async Task<FileUploadResult> UploadAsync(IAmazonS3 client, byte[] content, ObjectStorageS3BucketName bucket, string fileName, string? directoryInBucket=null, TimeSpan? lifetime=null)
        {
            // The stream wraps the given array, and the using disposes it once the transfer
            // completes.
            using var stream = new MemoryStream(content);

            var utility = new TransferUtility(client);
            var request = new TransferUtilityUploadRequest
            {
                InputStream = stream,
                Key = BuildFileName(fileName, directoryInBucket),
                BucketName = bucket.Value,
            };

            MetadataCollection metadata = request.Metadata;
            // The expiry is the current UTC time plus the lifetime; for example, a one-day
            // lifetime stores now plus 24 hours.
            if(lifetime is not null)
            {
                var now = DateTimeOffset.UtcNow;
                DateTimeOffset expiration = now.Add(lifetime.Value);
                metadata.Add("Expiration-Date", $"{expiration.ToTimestamp()}");
            }
            
            await utility.UploadAsync(request);

            // Returns request.Key rather than the plain file name, so the result includes the
            // directory.
            return FileUploadResult.Success(bucket, request.Key);
        }

        private static string BuildFileName(string fileName, string? directoryInBucket)
        {
            // Example: directory \reports\daily\ becomes /reports/daily/ after the replace, then
            // reports/daily after the trim, giving key reports/daily/a.json. Only outer slashes
            // are trimmed.
            if(string.IsNullOrWhiteSpace(directoryInBucket)) return fileName;

            string directory = directoryInBucket
                .Replace('\\', '/')
                .Trim('/');

            return $"{directory}/{fileName}";
        }

        private string? GenerateUrl(
            IAmazonS3 client,
            ObjectStorageS3BucketName bucketName,
            string fileName,
            string? directoryInBucket = null,
            TimeSpan? expires = null)
        {
            // The key follows the same rule as the upload, so the link points at the object just
            // stored.
            var request = new GetPreSignedUrlRequest
            {
                BucketName = bucketName.Value,
                Key = BuildFileName(fileName, directoryInBucket),
                Protocol = Protocol.HTTP
            };

            // The scheme follows the Ssl option, matching the client's UseHttp setting.
            if(_options.Ssl)
            {
                request.Protocol = Protocol.HTTPS;
            }

            // The SDK signs no link without an expiry, so a missing lifetime means one hour.
            request.Expires = DateTime.UtcNow.Add(expires ?? TimeSpan.FromHours(1));
            
            return client.GetPreSignedURL(request);
        }

        private static AmazonS3Client CreateClient(IObjectStorageS3ServiceOptions options)
        {
            // ForcePathStyle puts the bucket in the URL path instead of the host name, which suits
            // endpoints reached at one host; UseHttp is the inverse of Ssl.
            var config = new AmazonS3Config
            {
                ServiceURL = options.Host,
                UseHttp = !options.Ssl,
                ForcePathStyle = true
            };
            return new AmazonS3Client(options.AccessKey, options.SecretKey, config);
        }

        private readonly IObjectStorageS3ServiceOptions _options;
        private readonly ILogger<ObjectStorageS3Service> _logger;
        private readonly IBugReporter _reporter;
        private readonly AmazonS3Client _client;
        private readonly Encoding _encoding;
        private readonly IObjectStorageS3Service self;

        private bool _isDisposed;
    }
}
