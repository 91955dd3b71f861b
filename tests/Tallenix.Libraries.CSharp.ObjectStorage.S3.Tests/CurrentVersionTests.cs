/*
 * Integration tests for the IObjectStorageS3Service that AddTallenixObjectStorageS3 registers, run
 * against the S3 server whose host and keys StandIn reads from the environment. Each test builds
 * its own provider with this class's RecordingBugReporter and uses freshly named buckets, so tests
 * share no objects. The tests check three things. First, scoping and named clients. Second, how
 * upload keys, object expiry metadata and signed links are derived. Third, JSON round trips,
 * streaming and removal, and how failures are split between a Fail result and a thrown Exception,
 * with each failure reported once.
 */
using System.Text;
using System.Text.RegularExpressions;
using Amazon.S3.Model;
using Microsoft.Extensions.DependencyInjection;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Tests;

public class CurrentVersionTests
{
    private readonly RecordingBugReporter _reporter = new();

    /// <summary>
    /// Fills the options from the environment settings. A null defaultBucket still produces a
    /// bucket-name wrapper, and its value is null.
    /// </summary>
    private static void Configure(ObjectStorageS3ServiceOptions options, string? defaultBucket)
    {
        options.Host = StandIn.Host;
        options.AccessKey = StandIn.AccessKey;
        options.SecretKey = StandIn.SecretKey;
        options.DefaultBucket = new ObjectStorageS3BucketName(defaultBucket);
    }

    /// <summary>
    /// Each call builds a new provider. With the default null bucket, uploads must name their
    /// bucket or they fail, as the last test shows.
    /// </summary>
    private ServiceProvider Provider(string? defaultBucket = null) =>
        StandIn.Provider(_reporter, services => services.AddTallenixObjectStorageS3(options => Configure(options, defaultBucket)));

    /// <summary>
    /// Parses the digits after Expires= in a signed link. If the parameter is missing,
    /// Groups[1].Value is empty and long.Parse throws a FormatException.
    /// </summary>
    private static long UrlExpiry(string url) => long.Parse(Regex.Match(url, @"[?&]Expires=(\d+)").Groups[1].Value);

    public record Note(string Title, int Count);

    [Fact]
    public async Task Registration_DefaultClientIsScoped_NamedClientsUseTheirOwnOptions()
    {
        var options = new ObjectStorageS3ServiceOptions();
        Configure(options, StandIn.NewBucket());
        string archiveBucket = StandIn.NewBucket();
        using ServiceProvider provider = StandIn.Provider(_reporter, services => services
            .AddTallenixObjectStorageS3(options)
            .AddTallenixObjectStorageS3("archive", o => Configure(o, archiveBucket)));

        IObjectStorageS3Service first;
        using(IServiceScope scope = provider.CreateScope())
        {
            first = scope.ServiceProvider.GetRequiredService<IObjectStorageS3Service>();
            // Within one scope the default service resolves to a single instance.
            Assert.Same(first, scope.ServiceProvider.GetRequiredService<IObjectStorageS3Service>());
            IObjectStorageS3Factory factory = scope.ServiceProvider.GetRequiredService<IObjectStorageS3Factory>();
            // The factory's "default" name returns that same scoped instance rather than building
            // a second client.
            Assert.Same(first, factory.Create("default"));

            IObjectStorageS3Service archive = factory.Create("archive");
            Assert.NotSame(first, archive);
            // Named clients are cached per factory, so repeated Create calls return the same
            // object.
            Assert.Same(archive, factory.Create("archive"));
            // Neither upload names a bucket, so each one lands in its own client's default bucket
            // under the same key "n".
            FileUploadResult toArchive = await archive.UploadAsync(new byte[] { 1 }, new UploadParameters { FileName = "n" });
            FileUploadResult toDefault = await first.UploadAsync(new byte[] { 2 }, new UploadParameters { FileName = "n" });
            Assert.Equal(archiveBucket, toArchive.Bucket?.Value);
            Assert.Equal(options.DefaultBucket.Value, toDefault.Bucket?.Value);
        }
        using(IServiceScope other = provider.CreateScope())
        {
            // A new scope gets a new default service.
            Assert.NotSame(first, other.ServiceProvider.GetRequiredService<IObjectStorageS3Service>());
        }
        Assert.Empty(_reporter.Reports);

        // The scope disposed the factory and its services, and with them the client.
        Exception disposed = await Assert.ThrowsAsync<Exception>(() => first.GetAsync(options.DefaultBucket, "n"));
        // The disposed client's error comes back wrapped in a plain Exception, as with the other
        // failures in the last test.
        Assert.IsType<ObjectDisposedException>(disposed.InnerException);
    }

    [Fact]
    public async Task UploadBytes_StoresThemUnderTheBuiltKeyWithExpiryAndSignedLink()
    {
        using ServiceProvider provider = Provider();
        var service = provider.GetRequiredService<IObjectStorageS3Service>();
        var bucket = new ObjectStorageS3BucketName(StandIn.NewBucket());
        byte[] content = Encoding.UTF8.GetBytes("hello");
        long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        FileUploadResult result = await service.UploadAsync(content, new UploadParameters
        {
            Bucket = bucket,
            Directory = @"\docs\2026\",
            FileName = "a.txt",
            FileLifetime = TimeSpan.FromDays(1),
            GenerateUrl = true,
            UrlLifetime = TimeSpan.FromMinutes(5),
        });

        long end = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1;

        Assert.True(result.IsSuccess);
        // Backslashes become slashes and leading and trailing separators are dropped, so the
        // directory and file name join into this key.
        Assert.Equal("docs/2026/a.txt", result.FileName);
        Assert.Equal(content, await service.GetAsync(bucket, "docs/2026/a.txt"));

        using var client = StandIn.Client();
        GetObjectMetadataResponse metadata = await client.GetObjectMetadataAsync(bucket.Value, "docs/2026/a.txt");
        // Expiration-Date holds Unix seconds: upload time plus FileLifetime. Subtracting 86400,
        // one day, must land between start and end.
        long expiry = long.Parse(metadata.Metadata["Expiration-Date"]);
        Assert.InRange(expiry - 86400, start, end);

        // The link is path style: host, then bucket, then key, then the signed query.
        Assert.StartsWith(StandIn.Host + "/" + bucket.Value + "/docs/2026/a.txt?", result.Url);
        long urlExpiry = UrlExpiry(result.Url);
        // 300 seconds is the five-minute UrlLifetime given above.
        Assert.InRange(urlExpiry - 300, start, end);
        using var http = new HttpClient();
        // A plain HttpClient sends no credentials, so these bytes come back only through the
        // signature in the link.
        Assert.Equal(content, await http.GetByteArrayAsync(result.Url));

        // Without a UrlLifetime the link lasts one hour.
        FileUploadResult hour = await service.UploadAsync(content, new UploadParameters { Bucket = bucket, FileName = "b.txt", GenerateUrl = true });
        Assert.True(hour.IsSuccess);
        // With no UrlLifetime, 3600 seconds are expected.
        Assert.InRange(UrlExpiry(hour.Url) - 3600, start, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
        Assert.Equal(content, await http.GetByteArrayAsync(hour.Url));
        Assert.Empty(_reporter.Reports);
    }

    [Fact]
    public async Task UploadBytes_WithoutBucketOrName_UsesTheDefaultBucketAndAGeneratedName()
    {
        string defaultBucket = StandIn.NewBucket();
        using ServiceProvider provider = Provider(defaultBucket);
        var service = provider.GetRequiredService<IObjectStorageS3Service>();

        // A whitespace-only name counts as absent and a GUID is generated. With no Directory the
        // key is just that GUID.
        FileUploadResult result = await service.UploadAsync(new byte[] { 7 }, new UploadParameters { FileName = " " });

        Assert.True(result.IsSuccess);
        Assert.Equal(defaultBucket, result.Bucket?.Value);
        Assert.True(Guid.TryParse(result.FileName, out _));
        // Url stays null unless GenerateUrl is set.
        Assert.Null(result.Url);
        Assert.Equal(new byte[] { 7 }, await service.GetAsync(defaultBucket, result.FileName));
    }

    [Fact]
    public async Task UploadObject_RoundTripsAsJson()
    {
        using ServiceProvider provider = Provider();
        var service = provider.GetRequiredService<IObjectStorageS3Service>();
        var bucket = new ObjectStorageS3BucketName(StandIn.NewBucket());
        var note = new Note("first", 3);

        FileUploadResult viaParameters = await service.UploadAsync(note, new UploadParameters { Bucket = bucket, FileName = "note.json" });
        Assert.True(viaParameters.IsSuccess);
        // The stored form is compact JSON with property names as declared.
        Assert.Equal("{\"Title\":\"first\",\"Count\":3}", Encoding.UTF8.GetString(await service.GetAsync(bucket, "note.json")));
        Assert.Equal(note, await service.GetAsync<Note>(bucket, "note.json"));

        // Shorthand overload that takes the value, bucket and key directly.
        Assert.True((await service.UploadAsync(note with { Count = 4 }, bucket, "short.json")).IsSuccess);
        Assert.Equal(note with { Count = 4 }, await service.GetAsync<Note>(bucket.Value, "short.json"));

        // FileUploadParameters bundles the bytes with their UploadParameters in one argument.
        FileUploadResult file = await service.UploadAsync(new FileUploadParameters(new byte[] { 1, 2 }, new UploadParameters { Bucket = bucket, FileName = "f" }));
        Assert.True(file.IsSuccess);
        Assert.Equal(new byte[] { 1, 2 }, await service.GetAsync(bucket.Value, "f"));

        await Assert.ThrowsAsync<ArgumentNullException>(() => service.UploadAsync<Note>(null, new UploadParameters { Bucket = bucket }));
        Assert.Empty(_reporter.Reports);
    }

    [Fact]
    public async Task GetStream_ServesTheBytes_AndRemoveDeletesTheObject()
    {
        using ServiceProvider provider = Provider();
        var service = provider.GetRequiredService<IObjectStorageS3Service>();
        var bucket = new ObjectStorageS3BucketName(StandIn.NewBucket());
        await service.UploadAsync(new byte[] { 4, 5, 6 }, new UploadParameters { Bucket = bucket, FileName = "s" });

        // The caller owns the returned stream and disposes it here.
        using(Stream stream = await service.GetStreamAsync(bucket, "s"))
        using(var copy = new MemoryStream())
        {
            await stream.CopyToAsync(copy);
            Assert.Equal(new byte[] { 4, 5, 6 }, copy.ToArray());
        }

        Assert.True(await service.RemoveAsync(bucket, "s"));
        // Once removed, the key can't be read, so GetAsync throws.
        await Assert.ThrowsAsync<Exception>(() => service.GetAsync(bucket, "s"));
    }

    [Fact]
    public async Task Failures_AreLoggedReported_AndReturnFailOrThrow()
    {
        using ServiceProvider provider = Provider();
        var service = provider.GetRequiredService<IObjectStorageS3Service>();
        var missing = new ObjectStorageS3BucketName(StandIn.NewBucket());

        // There is no bucket in the parameters and no default, so the upload returns Fail with a
        // null Bucket rather than throwing.
        FileUploadResult upload = await service.UploadAsync(new byte[] { 1 }, new UploadParameters { FileName = "x" });
        Assert.True(upload.IsFail);
        Assert.Null(upload.Bucket);

        Exception get = await Assert.ThrowsAsync<Exception>(() => service.GetAsync(missing, "x"));
        Exception stream = await Assert.ThrowsAsync<Exception>(() => service.GetStreamAsync(missing, "x"));
        Exception remove = await Assert.ThrowsAsync<Exception>(() => service.RemoveAsync(missing, "x"));

        // Four reports: one for the failed upload plus one for each of the three calls that threw.
        Assert.Equal(4, _reporter.Reports.Count);
        // The tag is the service's type name.
        Assert.All(_reporter.Reports, report => Assert.Equal("ObjectStorageS3Service", report.Tag));
        // Skip(1) drops the upload's report. Each thrown Exception wraps, as InnerException, the
        // very exception that was reported, in call order.
        Assert.Equal(new[] { get.InnerException, stream.InnerException, remove.InnerException }, _reporter.Reports.Skip(1).Select(r => r.Exception));
        Assert.All(new[] { get, stream, remove }, e => Assert.NotNull(e.InnerException));
    }
}
