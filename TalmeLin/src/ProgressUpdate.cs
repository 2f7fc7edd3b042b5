/// <summary>A progress message reported while a checkup runs.</summary>
public sealed record ProgressUpdate(string Stage, string Message, int? Percent = null);
