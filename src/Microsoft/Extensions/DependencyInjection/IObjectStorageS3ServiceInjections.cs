/*
 * Registers the S3 object storage service and its connection settings in a dependency injection
 * container. The settings come either from a callback that fills a fresh credentials object, or
 * from a ready credentials instance.
 */
using System.Diagnostics.CodeAnalysis;
using Tallenix.Libraries.CSharp.ObjectStorage.S3;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;

namespace Microsoft.Extensions.DependencyInjection;

public static class IObjectStorageS3ServiceInjections
{
    public static void AddCyvatraObjectStorageS3Service([NotNull] IServiceCollection serviceCollection, [NotNull] Action<ObjectStorageS3ServiceCredentials> ctor)
    {
        var parameters = new ObjectStorageS3ServiceCredentials();
        ctor(parameters);
        serviceCollection.AddCyvatraObjectStorageS3Service(parameters);
    }

    public static void AddCyvatraObjectStorageS3Service([NotNull] IServiceCollection serviceCollection, IObjectStorageS3ServiceCredentials parameters)
    {
        // The factory returns the same captured object on every resolve, so all service instances
        // share one credentials instance despite the transient lifetime.
        serviceCollection.AddTransient<IObjectStorageS3ServiceCredentials>(_ => parameters);
        serviceCollection.AddTransient<IObjectStorageS3Service, ObjectStorageS3Service>();
    }
}
