/// <summary>A file sent with the report e-mail.</summary>
internal sealed record MailAttachment(string Name, string ContentType, byte[] Content);
