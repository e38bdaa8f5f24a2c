using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common;

public static class StringUtils
{
    /// <summary>
    /// Removes HTML tags, e.g. "&lt;b&gt;Board&lt;/b&gt; meeting" becomes "Board meeting"; entities stay encoded.
    /// </summary>
    public static string RemoveHtmlTags(string html) => Regex.Replace(html, "<[^>]*>", string.Empty);
}
