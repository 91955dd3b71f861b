/*
 * Registers S3 object storage in a service collection: the delegate overload fills a new
 * credentials object and passes it on, and the other overload registers those credentials as a
 * singleton and the service as transient.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3;

public static class Injections
{
    public static void AddCyvatraObjectStorageS3(
        [NotNull] this IServiceCollection serviceCollection,
        [NotNull] Action<ObjectStorageS3ServiceCredentials> ctor
    )
    {
        ObjectStorageS3ServiceCredentials parameters = new();
        // The delegate runs once, during registration, before the credentials are registered.
        ctor(parameters);
        serviceCollection.AddCyvatraObjectStorageS3(parameters);
    }
    public static void AddCyvatraObjectStorageS3(
        [NotNull] this IServiceCollection serviceCollection,
        [NotNull] IObjectStorageS3ServiceCredentials parameters
    )
    {
        serviceCollection.AddSingleton<IObjectStorageS3ServiceCredentials>((_) => parameters);
        // Each resolve builds a new ObjectStorageS3Service instance.
        serviceCollection.AddTransient<IObjectStorageS3Service, ObjectStorageS3Service>();
    }
}
