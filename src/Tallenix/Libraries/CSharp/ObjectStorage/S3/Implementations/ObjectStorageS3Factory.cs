/*
 * Creates storage services by name and caches them, so each name yields one instance for the
 * factory's lifetime. The registration makes the factory scoped, so that cache lasts one scope.
 * Creation combines the named options from the options monitor with a logger and the reporter.
 * Disposing the factory disposes every cached service.
 */
using System.Collections.Concurrent;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions;
using Tallenix.Libraries.CSharp.ObjectStorage.S3.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Tallenix.Libraries.CSharp.ObjectStorage.S3.Implementations;

internal sealed class ObjectStorageS3Factory :
    IObjectStorageS3Factory,
    IDisposable
{
    #region name of default service

    public static string DefaultName { get; } = "default";

    #endregion
    #region constructor

    public ObjectStorageS3Factory(
        ILoggerFactory loggerFactory,
        IBugReporter reporter,
        IOptionsMonitor<ObjectStorageS3ServiceOptions> monitor)
    {
        _monitor = monitor;
        _loggerFactory = loggerFactory;
        _reporter = reporter;

        _services = new ConcurrentDictionary<string, IObjectStorageS3Service>();
    }

    ~ObjectStorageS3Factory()
    {
        // The finalizer passes false, which skips the cached services and only marks the factory
        // disposed.
        Dispose(false);
    }

    #endregion
    #region public

    IObjectStorageS3Service IObjectStorageS3Factory.Create(string name)
    {
        return _services
            .GetOrAdd(
                name,
                Create);
    }

    #endregion
    #region private

    private IObjectStorageS3Service Create(string name)
    {
        // Options are read once, when the service is first built; later option changes do not
        // reach a cached instance.
        ObjectStorageS3ServiceOptions options = _monitor.Get(name);

        ILogger<ObjectStorageS3Service> logger = _loggerFactory.CreateLogger<ObjectStorageS3Service>();

        return new ObjectStorageS3Service(
            options,
            logger,
            _reporter);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if(_isDisposed) return;

        if(disposing)
        {
            if(_services is not null)
            {
                // The default service may also be disposed by the container that resolved it; the
                // service's own flag turns the second call into a no-op.
                foreach(IObjectStorageS3Service service in _services.Values)
                {
                    service
                        ?.Dispose();
                }
            }
        }

        _isDisposed = true;
    }

    #endregion

    private readonly IOptionsMonitor<ObjectStorageS3ServiceOptions> _monitor;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IBugReporter _reporter;
    private readonly ConcurrentDictionary<string, IObjectStorageS3Service> _services;

    private bool _isDisposed;
}
