using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common;

public static class StringUtils
{
    /// <summary>Removes HTML tags; entities stay encoded.</summary>
    public static string RemoveHtmlTags(string html) => Regex.Replace(html, "<[^>]*>", string.Empty);
}
