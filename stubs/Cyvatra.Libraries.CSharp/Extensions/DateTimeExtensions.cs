// Stand-in for the maker's shared library: date conversions.
namespace Cyvatra.Libraries.CSharp.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// Unix time in seconds.
    /// </summary>
    public static long ToTimestamp(this DateTimeOffset value) => value.ToUnixTimeSeconds();
}
