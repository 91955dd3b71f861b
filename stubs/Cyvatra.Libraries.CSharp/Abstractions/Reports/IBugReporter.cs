// Stand-in for the maker's shared library: the bug reporter that the library's caller hands in.
namespace Cyvatra.Libraries.CSharp.Abstractions.Reports;

public interface IBugReporter
{
    Task ProcessExceptionAsync(string tag, Exception exception, string message);
}
