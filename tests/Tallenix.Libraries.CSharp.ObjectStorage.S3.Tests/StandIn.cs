using Amazon.S3;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.DependencyInjection;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Tests;

/// <summary>
/// The bug reporter a caller hands in, here one that records what reaches it.
/// </summary>
internal sealed class RecordingBugReporter : IBugReporter
{
    public List<(string Tag, Exception Exception, string Message)> Reports { get; } = new();

    public Task ProcessExceptionAsync(string tag, Exception exception, string message)
    {
        lock(Reports) Reports.Add((tag, exception, message));
        return Task.CompletedTask;
    }
}

/// <summary>
/// The S3 stand-in that stubs/s3/start.js runs the tests beside, and a caller's registration.
/// </summary>
internal static class StandIn
{
    public static string Host => Setting("S3_HOST");
    public static string AccessKey => Setting("S3_ACCESS_KEY");
    public static string SecretKey => Setting("S3_SECRET_KEY");

    public static string NewBucket() => "bucket-" + Guid.NewGuid().ToString("N");

    public static ServiceProvider Provider(RecordingBugReporter reporter, Action<IServiceCollection> register)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IBugReporter>(reporter);
        register(services);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// A plain SDK client, to look at what the library stored.
    /// </summary>
    public static AmazonS3Client Client() =>
        new(AccessKey, SecretKey, new AmazonS3Config { ServiceURL = Host, UseHttp = true, ForcePathStyle = true });

    private static string Setting(string name) =>
        Environment.GetEnvironmentVariable(name)
        ?? throw new InvalidOperationException($"{name} is not set: run the tests through the S3 stand-in, `node stubs/s3/start.js dotnet test` (see README.md).");
}
