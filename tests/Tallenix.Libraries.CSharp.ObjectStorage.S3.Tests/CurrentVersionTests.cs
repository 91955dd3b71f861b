using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Tests;

public class CurrentVersionTests
{
    private readonly RecordingBugReporter _reporter = new();

    private ServiceProvider Provider(string? defaultBucket = null) =>
        StandIn.Provider(_reporter, services => services.AddTallenixObjectStorageS3(options =>
        {
            options.Host = StandIn.Host;
            options.AccessKey = StandIn.AccessKey;
            options.SecretKey = StandIn.SecretKey;
            options.DefaultBucket = new ObjectStorageS3BucketName(defaultBucket);
        }));

    [Fact]
    public async Task UploadBytes_StoresThemUnderTheBuiltKey()
    {
        using ServiceProvider provider = Provider();
        var service = provider.GetRequiredService<IObjectStorageS3Service>();
        var bucket = new ObjectStorageS3BucketName(StandIn.NewBucket());
        byte[] content = Encoding.UTF8.GetBytes("hello");

        FileUploadResult result = await service.UploadAsync(content, new UploadParameters
        {
            Bucket = bucket,
            Directory = @"\docs\2026\",
            FileName = "a.txt",
        });

        Assert.True(result.IsSuccess);
        Assert.Equal("docs/2026/a.txt", result.FileName);
        Assert.Equal(content, await service.GetAsync(bucket, "docs/2026/a.txt"));
        Assert.Empty(_reporter.Reports);
    }
}
