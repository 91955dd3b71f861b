// Example caller: stores the file named on the command line and a small object in S3, reads them
// back and removes one. The server's address and keys come from S3_HOST, S3_ACCESS_KEY and
// S3_SECRET_KEY, as stubs/s3/start.js sets them.
using System.Text;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;

// Exactly one argument, the path of the file to upload, is required. Otherwise the usage text is
// printed and the exit code is 2.
if(args.Length != 1)
{
    Console.Error.WriteLine("Use: Example FILE");
    return 2;
}

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddConsole());
// Registered so that failures the library reports are printed to standard error.
services.AddSingleton<IBugReporter, PrintingBugReporter>();
services.AddTallenixObjectStorageS3(options =>
{
    // If a variable is unset, the option is left null.
    options.Host = Environment.GetEnvironmentVariable("S3_HOST");
    options.AccessKey = Environment.GetEnvironmentVariable("S3_ACCESS_KEY");
    options.SecretKey = Environment.GetEnvironmentVariable("S3_SECRET_KEY");
    // Used whenever UploadParameters names no Bucket, as in the file upload below.
    options.DefaultBucket = new ObjectStorageS3BucketName("example");
});

using ServiceProvider provider = services.BuildServiceProvider();
using IServiceScope scope = provider.CreateScope();
// The default service is scoped, and the tests show it is disposed with its scope, so it is used
// only inside this scope.
var storage = scope.ServiceProvider.GetRequiredService<IObjectStorageS3Service>();

// The file goes to the default bucket under uploads/ plus its file name, with a signed link valid
// for ten minutes.
FileUploadResult file = await storage.UploadAsync(await File.ReadAllBytesAsync(args[0]), new UploadParameters
{
    Directory = "uploads",
    FileName = Path.GetFileName(args[0]),
    GenerateUrl = true,
    UrlLifetime = TimeSpan.FromMinutes(10),
});
// Bucket is null when an upload fails, hence the null-conditional access.
Console.WriteLine($"file upload: {file.IsSuccess}, {file.Bucket?.Value}/{file.FileName}, link {file.Url}");

// The object is stored as JSON, and GetAsync<Note> reads it back below.
FileUploadResult note = await storage.UploadAsync(new Note("hello", 1), new ObjectStorageS3BucketName("example"), "note.json");
Console.WriteLine($"object upload: {note.IsSuccess}, {note.Bucket?.Value}/{note.FileName}");
// Exit code 1 if either upload failed. The reads below depend on Bucket being set.
if(file.IsFail || note.IsFail) return 1;

// FileName holds the full key, directory included.
byte[] bytes = await storage.GetAsync(file.Bucket.Value, file.FileName);
Console.WriteLine($"file read back: {bytes.Length} bytes");
Note back = await storage.GetAsync<Note>("example", note.FileName);
Console.WriteLine($"object read back: {back}");

// The StreamReader disposes the returned stream when it is done.
using(var reader = new StreamReader(await storage.GetStreamAsync(note.Bucket.Value, note.FileName), Encoding.UTF8))
{
    Console.WriteLine($"object as a stream: {await reader.ReadToEndAsync()}");
}

Console.WriteLine($"object removed: {await storage.RemoveAsync(note.Bucket.Value, note.FileName)}");
return 0;

record Note(string Text, int Count);

/// <summary>
/// Prints the tag, message and exception message, then completes synchronously.
/// </summary>
class PrintingBugReporter : IBugReporter
{
    public Task ProcessExceptionAsync(string tag, Exception exception, string message)
    {
        Console.Error.WriteLine($"bug report [{tag}] {message}: {exception.Message}");
        return Task.CompletedTask;
    }
}
