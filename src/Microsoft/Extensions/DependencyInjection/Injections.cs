/*
 * Registers the S3 storage client with dependency injection: every overload ends in the named one,
 * which stores the named options through Configure, adds one scoped factory and, only for the
 * default name, a scoped service resolved through that factory. Unnamed overloads use the
 * factory's default name.
 */
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Implementations;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

public static class Injections
{
    public static IServiceCollection AddTallenixObjectStorageS3(
        [System.Diagnostics.CodeAnalysis.NotNull] this IServiceCollection services,
        [System.Diagnostics.CodeAnalysis.NotNull] IObjectStorageS3ServiceOptions options)
    {
        return services
            .AddTallenixObjectStorageS3(
                ObjectStorageS3Factory.DefaultName,
                options);
    }

    public static IServiceCollection AddTallenixObjectStorageS3(
        [System.Diagnostics.CodeAnalysis.NotNull] this IServiceCollection services,
        string name,
        [System.Diagnostics.CodeAnalysis.NotNull] IObjectStorageS3ServiceOptions options)
    {
        return services
            .AddTallenixObjectStorageS3(
                name,
                c =>
                {
                    c.Host = options.Host;
                    c.Ssl = options.Ssl;
                    c.AccessKey = options.AccessKey;
                    c.SecretKey = options.SecretKey;
                    c.DefaultBucket = options.DefaultBucket;
                });
    }
    public static IServiceCollection AddTallenixObjectStorageS3(
        [System.Diagnostics.CodeAnalysis.NotNull] this IServiceCollection services,
        [System.Diagnostics.CodeAnalysis.NotNull] Action<ObjectStorageS3ServiceOptions> buildAction)
    {
        return services
            .AddTallenixObjectStorageS3(
                ObjectStorageS3Factory.DefaultName,
                buildAction);
    }

    public static IServiceCollection AddTallenixObjectStorageS3(
        [System.Diagnostics.CodeAnalysis.NotNull] this IServiceCollection services,
        string name,
        [System.Diagnostics.CodeAnalysis.NotNull] Action<ObjectStorageS3ServiceOptions> buildAction)
    {
        // Each call adds another configure action; for a repeated name they run in registration
        // order, so later values win.
        services
            .Configure(name, buildAction);

        // TryAdd keeps the first registration, so all names share one factory per scope.
        services
            .TryAddScoped<IObjectStorageS3Factory, ObjectStorageS3Factory>();

        services
            .TryAddDefaultService(name);

        return services;
    }

    private static void TryAddDefaultService(
        this IServiceCollection services,
        string name)
    {
        // Other names are reached only through IObjectStorageS3Factory.Create.
        if(ObjectStorageS3Factory.DefaultName != name) return;

        services
            .TryAddScoped<IObjectStorageS3Service>(provider =>
            {
                // The factory caches by name, so this injected service and factory.Create of the
                // default name in the same scope are one object.
                IObjectStorageS3Factory factory = provider.GetRequiredService<IObjectStorageS3Factory>();
                return factory.Create(ObjectStorageS3Factory.DefaultName);
            });
    }
}
