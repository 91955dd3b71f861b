// Stand-in for the maker's shared library: the tag of a type, for logs and bug reports.
namespace Cyvatra.Libraries.CSharp.Extensions;

public static class TypeExtend
{
    /// <summary>
    /// Plain static, so that a `using static` import reaches it by its simple name.
    /// </summary>
    public static string GetTag(Type type) => type.Name;
}

public static class TypeExtensions
{
    public static string GetTag(this Type type) => TypeExtend.GetTag(type);
}
