using System.Globalization;

internal sealed partial class SessionInfo
{
    /// <summary>The session's label, shown when the program starts.</summary>
    public string Label => label;

    private string BuildLabel() => "Session " + processId.ToString(CultureInfo.InvariantCulture);
}
