/*
 * Holds the shared palette and fonts as static fields created once per process. Neutrals (text,
 * muted, border, panel, white) sit beside accent, link and the three status colours.
 */
using System.Drawing;

/// <summary>Shared colours and fonts for the app's forms.</summary>
internal static class Theme
{
    /// <summary>
    /// The accent and link colours are close blues, with the link colour slightly lighter.
    /// </summary>
    public static readonly Color AccentColor = Color.FromArgb(11, 58, 117);

    public static readonly Color TextColor = Color.FromArgb(27, 31, 36);

    public static readonly Color MutedTextColor = Color.FromArgb(91, 101, 112);

    public static readonly Color BorderColor = Color.FromArgb(217, 222, 228);

    public static readonly Color WhiteColor = Color.White;

    public static readonly Color PanelColor = Color.FromArgb(243, 245, 248);

    public static readonly Color LinkColor = Color.FromArgb(11, 92, 173);

    /// <summary>
    /// Warning, error and success are dark amber, red and green, giving enough contrast on white.
    /// </summary>
    public static readonly Color WarningColor = Color.FromArgb(138, 90, 0);

    public static readonly Color ErrorColor = Color.FromArgb(180, 35, 24);

    public static readonly Color SuccessColor = Color.FromArgb(30, 123, 52);

    /// <summary>
    /// Sizes are in points, the Font constructor's default unit; BodyFont and SmallFont share one
    /// family and differ only in size.
    /// </summary>
    public static readonly Font BodyFont = new Font("UnreadableFontA", 10f);

    public static readonly Font BodyLargeFont = new Font("UnreadableFontB", 10.5f);

    public static readonly Font SmallFont = new Font("UnreadableFontA", 9f);

    /// <summary>
    /// TitleFont, HeadingFont and SubheadingFont step down from 20 to 17 to 11 points, in the same
    /// family as BodyLargeFont.
    /// </summary>
    public static readonly Font TitleFont = new Font("UnreadableFontB", 20f);

    public static readonly Font HeadingFont = new Font("UnreadableFontB", 17f);

    public static readonly Font SubheadingFont = new Font("UnreadableFontB", 11f);

    public static readonly Font LabelFont = new Font("UnreadableFontC", 11f);
}
