/*
 * Runs storage operations against an S3-compatible endpoint: it uploads bytes, JSON-serialized
 * objects or parameter-carried content, downloads as bytes or deserialized JSON, and deletes
 * objects. Each public operation builds its own client from the shared credentials and config, and
 * disposes it when the method returns. Uploads fill in defaults, create the bucket if it is
 * missing, upload, and then optionally presign a URL. The typed overloads and the parameter-object
 * overload all funnel through the byte upload. Errors are logged and reported; a failed upload
 * returns a fail result, while a failed get or remove throws a generic exception.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Text;

using static Cyvatra.Libraries.CSharp.Extensions.TypeExtend;
using static Cyvatra.Libraries.CSharp.Extensions.TimeSpanExtensions;
using static Cyvatra.Libraries.CSharp.Extensions.DateTimeExtensions;

using Cyvatra.Libraries.CSharp.Abstractions.Reports;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3;

internal class ObjectStorageS3Service : IObjectStorageS3Service
{
	/// <summary>
	/// Passed to the bug reporter with each caught exception.
	/// </summary>
	private static readonly string _tag = GetTag(typeof(ObjectStorageS3Service));
	private readonly IObjectStorageS3ServiceCredentials _credentials;
	private readonly ILogger<IObjectStorageS3Service> _logger;
	private readonly IBugReporter _bugReporter;
	private readonly AmazonS3Config _config;
	/// <summary>
	/// Explicit interface members cannot be called through this without a cast, so this
	/// interface-typed reference lets one overload call another.
	/// </summary>
	private readonly IObjectStorageS3Service self;
	public ObjectStorageS3Service(IObjectStorageS3ServiceCredentials credentials, ILogger<IObjectStorageS3Service> logger, IBugReporter bugReporter)
	{
		_credentials = credentials;
		_logger = logger;
		_bugReporter = bugReporter;

		// ForcePathStyle puts the bucket name in the URL path rather than the host name, and
		// UseHttp is simply the inverse of Ssl.
		_config = new AmazonS3Config
		{
			ServiceURL = _credentials.Host,
			UseHttp = !_credentials.Ssl,
			ForcePathStyle = true
		};
		self = this;
	}

	async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync(byte[] content, UploadParameters parameters)
	{
		using var client = new AmazonS3Client(
			_credentials.AccessKey,
			_credentials.SecretKey,
			_config
		);

		try
		{
			// Bucket is a nullable struct, so a null value falls back to the configured default
			// bucket.
			var bucket = parameters.Bucket ?? _credentials.DefaultBucket;
			var fileName = parameters.FileName;
			if (String.IsNullOrWhiteSpace(fileName))
			{
				// A blank name becomes a random GUID, and the result, key and URL all use this
				// generated name.
				fileName = Guid.NewGuid().ToString();
			}
			var directoryInBucket = parameters.DirectoryInBucket;
			if (String.IsNullOrWhiteSpace(directoryInBucket))
			{
				// Null or whitespace becomes empty, so BuildFileName returns the bare file name
				// with no directory prefix.
				directoryInBucket = string.Empty;
			}

			// Every upload first lists all buckets to check that this one exists.
			await EnsureCreatedBucketAsync(client, bucket);
			var result = await UploadAsync(
				client,
				content,
				bucket,
				fileName,
				directoryInBucket,
				parameters.FileLifetime
			);
			if (parameters.GenerateUrl)
			{
				// The URL is built only after the upload returns; any exception before this point
				// yields Fail instead.
				result.Url = GenerateUrl(client, bucket, fileName, directoryInBucket, parameters.UrlLifetime);
			}
			return result;
		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "File upload error.");
			await _bugReporter.ProcessExceptionAsync(_tag, exception, "File upload error.");
		}
		// Reached only after an exception was caught; Fail carries IsSuccess false and no bucket,
		// name or URL.
		return FileUploadResult.Fail;
	}

	async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync<T>(T @object, UploadParameters parameters)
	{
		if (@object == null)
		{
			throw new ArgumentNullException(nameof(@object));
		}
		// Serialized with Newtonsoft defaults and encoded as UTF-8, then stored through the byte
		// upload path.
		var asString = JsonConvert.SerializeObject(@object);
		var bytes = Encoding.UTF8.GetBytes(asString);
		return await self.UploadAsync(bytes, parameters);
	}

	async Task<FileUploadResult> IObjectStorageS3Service.UploadAsync(FileUploadParameters parameters)
	{
		return await self.UploadAsync(parameters.Content, parameters);
	}

	/// <summary>
	/// Matches bucket names exactly; if none matches, it creates the bucket with a public-read ACL.
	/// The check and the create are two separate calls.
	/// </summary>
	private static async Task EnsureCreatedBucketAsync(IAmazonS3 client, ObjectStorageS3BucketName bucketName)
	{
		var list = await client.ListBucketsAsync();
		var isFound = list
			.Buckets
			.Any(b => b.BucketName == bucketName.Value);
		if (isFound)
		{
			return;
		}
		var request = new PutBucketRequest()
		{
			BucketName = bucketName.Value,
			CannedACL = S3CannedACL.PublicRead
		};
		await client.PutBucketAsync(request);
	}

	/// <summary>
	/// Adds an Expiration-Date metadata entry only when a lifetime is given, for example now plus 2
	/// hours for a two-hour lifetime. The entry is only metadata, and nothing here deletes the
	/// object.
	/// </summary>
	private async Task<FileUploadResult> UploadAsync(IAmazonS3 client, byte[] content, ObjectStorageS3BucketName bucket, string fileName, string? directoryInBucket = null, TimeSpan? lifetime = default)
	{
		var fullFileName = BuildFileName(fileName, directoryInBucket);
		// The stream wraps the caller's array and is disposed once the awaited upload finishes.
		using var stream = new MemoryStream(content);
		var utility = new TransferUtility(client);
		var request = new TransferUtilityUploadRequest()
		{
			InputStream = stream,
			Key = fullFileName,
			BucketName = bucket.Value,
			CannedACL = S3CannedACL.PublicRead
		};
		var metadata = request.Metadata;
		if (lifetime.HasValue)
		{
			var now = DateTimeOffset.UtcNow;
			var expiration = now.Add(lifetime.Value);
			metadata.Add("Expiration-Date", $"{expiration.ToTimestamp()}");
		}
		await utility.UploadAsync(request);
		// request.Key includes any directory prefix, so the result's FileName is the full key that
		// GetAsync and RemoveAsync expect.
		return FileUploadResult.Success(bucket, request.Key);
	}

	/// <summary>
	/// Trim removes only leading and trailing slashes. For example, "a.json" with directory
	/// "/docs/x/" gives "docs/x/a.json", and with a blank directory gives "a.json".
	/// </summary>
	private string BuildFileName(string fileName, string? directoryInBucket = null)
	{
		var file = fileName ?? "";
		if (String.IsNullOrWhiteSpace(directoryInBucket))
		{
			return file;
		}
		var dirInBucket = directoryInBucket.Trim('/');
		return $"{dirInBucket}/{file}";
	}

	/// <summary>
	/// Builds the same key as the upload did. The scheme follows Ssl, and expiry is UTC now plus
	/// expires, or one hour when expires is null.
	/// </summary>
	private string GenerateUrl(
		IAmazonS3 client,
		ObjectStorageS3BucketName bucketName,
		string fileName,
		string? directoryInBucket = null,
		TimeSpan? expires = default
	)
	{
		var request = new GetPreSignedUrlRequest()
		{
			BucketName = bucketName.Value,
			Key = BuildFileName(fileName, directoryInBucket),
			Protocol = Protocol.HTTP
		};
		if (_credentials.Ssl)
		{
			request.Protocol = Protocol.HTTPS;
		}
		request.Expires = DateTime.UtcNow.Add(expires ?? TimeSpan.FromHours(1));
		return client.GetPreSignedURL(request);
	}

	/// <summary>
	/// fileName is used directly as the key, so it must include any directory prefix. The whole
	/// object is buffered in memory before it is returned.
	/// </summary>
	async Task<byte[]> IObjectStorageS3Service.GetAsync(ObjectStorageS3BucketName bucket, string fileName)
	{
		using var client = new AmazonS3Client(
			_credentials.AccessKey,
			_credentials.SecretKey,
			_config
		);

		try
		{
			var request = new GetObjectRequest()
			{
				BucketName = bucket.Value,
				Key = fileName
			};
			var response = await client.GetObjectAsync(request);
			using var memoryStream = new MemoryStream();
			using (Stream responseStream = response.ResponseStream)
			{
				responseStream.CopyTo(memoryStream);
			}
			return memoryStream.ToArray();
		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "File donwload error.");
			await _bugReporter.ProcessExceptionAsync(_tag, exception, "File donwload error.");
		}
		// Reached only after the catch; the original exception is logged and reported but not
		// attached to this one.
		throw new Exception("Problem with download files.");
	}

	async Task<T> IObjectStorageS3Service.GetAsync<T>(ObjectStorageS3BucketName bucket, string fileName)
	{
		// Decodes the downloaded bytes as UTF-8 and deserializes them with Newtonsoft defaults,
		// mirroring the typed upload.
		var bytes = await self.GetAsync(bucket, fileName);
		var asString = Encoding.UTF8.GetString(bytes);
		return JsonConvert.DeserializeObject<T>(asString);
	}

	/// <summary>
	/// Returns true on success; a failure throws rather than returning false.
	/// </summary>
	async Task<bool> IObjectStorageS3Service.RemoveAsync(ObjectStorageS3BucketName bucket, string fileName)
	{
		using var client = new AmazonS3Client(
			_credentials.AccessKey,
			_credentials.SecretKey,
			_config
		);

		try
		{
			var request = new DeleteObjectRequest()
			{
				BucketName = bucket.Value,
				Key = fileName
			};
			await client.DeleteObjectAsync(request);
			return true;
		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "File deleted error.");
			await _bugReporter.ProcessExceptionAsync(_tag, exception, "File deleted error.");
		}
		throw new Exception("Problem with deleted file.");
	}
}
