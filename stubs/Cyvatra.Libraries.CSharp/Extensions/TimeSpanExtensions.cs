// Stand-in for the maker's shared library: imported by the earlier service, none of its members is called.
namespace Cyvatra.Libraries.CSharp.Extensions;

public static class TimeSpanExtensions
{
}
