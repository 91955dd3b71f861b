/*
 * Tests for the Services-namespace API: the AddCyvatraObjectStorageS3Service and
 * AddCyvatraObjectStorageS3 registrations configured through ObjectStorageS3ServiceCredentials,
 * against the same S3 server. A theory runs each registration form through upload, read and
 * remove. The other tests cover JSON uploads with expiry metadata and signed links, and failure
 * handling: a failed upload returns Fail, a missing key throws, and each failure is reported once.
 */
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.DependencyInjection;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Services.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Tests;

public class EarlierVersionTests
{
    private readonly RecordingBugReporter _reporter = new();

    /// <summary>
    /// Copies the environment settings into the credentials. A null defaultBucket gives a wrapper
    /// whose value is null.
    /// </summary>
    private static void Configure(ObjectStorageS3ServiceCredentials credentials, string? defaultBucket)
    {
        credentials.Host = StandIn.Host;
        credentials.AccessKey = StandIn.AccessKey;
        credentials.SecretKey = StandIn.SecretKey;
        credentials.DefaultBucket = new ObjectStorageS3BucketName(defaultBucket);
    }

    /// <summary>
    /// Builds credentials for the overloads that take an object instead of a configure action.
    /// </summary>
    private static ObjectStorageS3ServiceCredentials Credentials(string? defaultBucket)
    {
        var credentials = new ObjectStorageS3ServiceCredentials();
        Configure(credentials, defaultBucket);
        return credentials;
    }

    private static IObjectStorageS3Service Service(ServiceProvider provider) => provider.GetRequiredService<IObjectStorageS3Service>();

    public record Note(string Title, int Count);

    /// <summary>
    /// Each string selects one registration call in the switch below. The default branch serves the
    /// fourth.
    /// </summary>
    [Theory]
    [InlineData("AddCyvatraObjectStorageS3Service(action)")]
    [InlineData("AddCyvatraObjectStorageS3Service(credentials)")]
    [InlineData("AddCyvatraObjectStorageS3(action)")]
    [InlineData("AddCyvatraObjectStorageS3(credentials)")]
    public async Task Registration_ResolvesAServiceThatUploadsGetsAndRemoves(string registration)
    {
        string bucket = StandIn.NewBucket();
        using ServiceProvider provider = StandIn.Provider(_reporter, services =>
        {
            switch(registration)
            {
                case "AddCyvatraObjectStorageS3Service(action)": services.AddCyvatraObjectStorageS3Service(c => Configure(c, bucket)); break;
                case "AddCyvatraObjectStorageS3Service(credentials)": services.AddCyvatraObjectStorageS3Service(Credentials(bucket)); break;
                case "AddCyvatraObjectStorageS3(action)": services.AddCyvatraObjectStorageS3(c => Configure(c, bucket)); break;
                default: services.AddCyvatraObjectStorageS3(Credentials(bucket)); break;
            }
        });
        IObjectStorageS3Service service = Service(provider);

        // No bucket is given, so the default one is used. The slashes around the directory are
        // trimmed, so the key becomes in/dir/a.bin.
        FileUploadResult result = await service.UploadAsync(new byte[] { 1, 2, 3 }, new UploadParameters { DirectoryInBucket = "/in/dir/", FileName = "a.bin" });

        Assert.True(result.IsSuccess);
        Assert.Equal(bucket, result.Bucket?.Value);
        Assert.Equal("in/dir/a.bin", result.FileName);
        Assert.Equal(new byte[] { 1, 2, 3 }, await service.GetAsync(bucket, "in/dir/a.bin"));
        // Removal takes the wrapper type, while the read above took a plain string.
        Assert.True(await service.RemoveAsync(new ObjectStorageS3BucketName(bucket), "in/dir/a.bin"));
        using var client = StandIn.Client();
        // An empty listing confirms that the only object was deleted.
        Assert.Empty((await client.ListObjectsAsync(bucket)).S3Objects);
        Assert.Empty(_reporter.Reports);
    }

    [Fact]
    public async Task UploadObject_RoundTripsAsJson_WithExpiryAndLink_AndFileParametersUploadTheirContent()
    {
        var bucket = new ObjectStorageS3BucketName(StandIn.NewBucket());
        using ServiceProvider provider = StandIn.Provider(_reporter, services => services.AddCyvatraObjectStorageS3Service(Credentials(null)));
        IObjectStorageS3Service service = Service(provider);
        long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // The positional arguments are object lifetime one hour, link requested, and link lifetime
        // five minutes.
        FileUploadResult json = await service.UploadAsync(new Note("n", 2), bucket, "note.json", TimeSpan.FromHours(1), true, TimeSpan.FromMinutes(5));

        Assert.True(json.IsSuccess);
        Assert.Equal(new Note("n", 2), await service.GetAsync<Note>(bucket.Value, "note.json"));
        using var client = StandIn.Client();
        GetObjectMetadataResponse metadata = await client.GetObjectMetadataAsync(bucket.Value, "note.json");
        // 3600 seconds is the one-hour lifetime. The upper bound here has no extra second of
        // slack.
        Assert.InRange(long.Parse(metadata.Metadata["Expiration-Date"]) - 3600, start, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        using var http = new HttpClient();
        Assert.Equal("{\"Title\":\"n\",\"Count\":2}", await http.GetStringAsync(json.Url));
        // Asking for a link without a link lifetime still yields a working link.
        FileUploadResult hour = await service.UploadAsync(new Note("h", 1), bucket, "hour.json", generateUrl: true);
        Assert.True(hour.IsSuccess);
        Assert.Equal("{\"Title\":\"h\",\"Count\":1}", await http.GetStringAsync(hour.Url));

        // No FileName is given, so the key is a generated GUID.
        FileUploadResult file = await service.UploadAsync(new FileUploadParameters(Encoding.UTF8.GetBytes("content"), new UploadParameters { Bucket = bucket }));
        Assert.True(Guid.TryParse(file.FileName, out _));
        Assert.Equal("content", Encoding.UTF8.GetString(await service.GetAsync(bucket, file.FileName)));
        Assert.Empty(_reporter.Reports);
    }

    [Fact]
    public async Task Failures_AreReported_AndReturnFailOrThrow()
    {
        using ServiceProvider provider = StandIn.Provider(_reporter, services => services.AddCyvatraObjectStorageS3Service(Credentials(null)));
        IObjectStorageS3Service service = Service(provider);

        // No bucket and no default, so the upload returns Fail and reports once.
        FileUploadResult upload = await service.UploadAsync(new byte[] { 1 }, new UploadParameters { FileName = "x" });
        Assert.True(upload.IsFail);
        Assert.Single(_reporter.Reports);

        string bucket = StandIn.NewBucket();
        await service.UploadAsync(new byte[] { 1 }, new UploadParameters { Bucket = new ObjectStorageS3BucketName(bucket), FileName = "x" });
        await Assert.ThrowsAsync<Exception>(() => service.GetAsync(bucket, "missing"));
        Assert.Equal(2, _reporter.Reports.Count);
        Assert.Equal("ObjectStorageS3Service", _reporter.Reports[1].Tag);
        // Here the reporter receives the AmazonS3Exception itself.
        Assert.IsType<AmazonS3Exception>(_reporter.Reports[1].Exception);
    }
}
