/*
 * Registers S3 object-storage credentials and the storage service with a dependency-injection
 * container, and offers read helpers that take a plain bucket string. The delegate overload fills
 * a new credentials object and hands it to the interface overload, which performs the
 * registration.
 */
using System.Diagnostics.CodeAnalysis;
using Tallenix.Libraries.CSharp.ObjectStorage.S3;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

namespace Microsoft.Extensions.DependencyInjection;

public static class ObjectStorageS3ServiceExtensions
{
	public static void AddCyvatraObjectStorageS3Service(
		[NotNull] this IServiceCollection serviceCollection,
		[NotNull] Action<ObjectStorageS3ServiceCredentials> ctor)
	{
		ObjectStorageS3ServiceCredentials parameters = new();
		// The caller's delegate sets the credentials before they are registered.
		ctor(parameters);

		serviceCollection.AddCyvatraObjectStorageS3Service(parameters);
	}

	public static void AddCyvatraObjectStorageS3Service(
		[NotNull] this IServiceCollection serviceCollection,
		IObjectStorageS3ServiceCredentials parameters)
	{
		// Although registered as transient, the factory returns the same captured credentials
		// instance on every resolution, under the IObjectStorageS3ServiceCredentials type.
		serviceCollection.AddTransient(_ => parameters);
		serviceCollection.AddTransient<IObjectStorageS3Service, ObjectStorageS3Service>();
	}

	public static Task<byte[]> GetAsync(
		IObjectStorageS3Service service,
		string rawBucket,
		string fileName)
	{
		// Wraps the raw string in the bucket-name type so the typed service overload can be
		// called.
		ObjectStorageS3BucketName bucket = new(rawBucket);
		return service.GetAsync(bucket, fileName);
	}

	public static Task<T> GetAsync<T>(
		IObjectStorageS3Service service,
		string rawBucket,
		string fileName) where T : class
	{
		ObjectStorageS3BucketName bucket = new(rawBucket);
		return service.GetAsync<T>(bucket, fileName);
	}

}
