using System.Globalization;

/// <summary>
/// The program's hidden strings, looked up by id. Their texts are not part of these files: each
/// id gives a placeholder that names it, never the text.
/// </summary>
internal static class StringTable
{
    public static string Get(int id) => "UnreadableString" + id.ToString(CultureInfo.InvariantCulture);
}
