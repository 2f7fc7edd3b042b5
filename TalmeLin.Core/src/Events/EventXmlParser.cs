using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace TalmeLin.Core.Events;

/// <summary>
/// Turns an event's XML rendering into a <see cref="SystemEvent"/>, so detectors reason
/// about named fields instead of searching raw text.
/// </summary>
public static class EventXmlParser
{
    private static readonly XNamespace Schema = "http://schemas.microsoft.com/win/2004/08/events/event";

    /// <summary>Parses one event XML rendering, or <c>null</c> when it is not one.</summary>
    public static SystemEvent? Parse(string? xml)
    {
        if (string.IsNullOrWhiteSpace(xml)) return null;

        XElement root;
        try
        {
            // Malformed input surfaces as XmlException, which becomes null so one bad rendering
            // cannot stop ParseAll.
            root = XElement.Parse(xml, LoadOptions.None);
        }
        catch (XmlException)
        {
            return null;
        }

        var system = root.Element(Schema + "System");
        if (system is null) return null;

        var provider = system.Element(Schema + "Provider");
        // The Name attribute wins; EventSourceName is read only when Name is absent.
        var source = provider?.Attribute("Name")?.Value ?? provider?.Attribute("EventSourceName")?.Value;
        if (string.IsNullOrWhiteSpace(source)) return null;

        var idText = system.Element(Schema + "EventID")?.Value;
        // NumberStyles.None rejects signs, spaces and separators, so " 41" or "-1" drops the whole
        // event.
        if (!int.TryParse(idText, NumberStyles.None, CultureInfo.InvariantCulture, out var eventId))
            return null;

        var time = ParseSystemTime(system.Element(Schema + "TimeCreated")?.Attribute("SystemTime")?.Value);
        // An event without a readable TimeCreated is discarded rather than given a placeholder
        // time.
        if (time is null) return null;

        return new SystemEvent(source, eventId, time.Value, ReadData(root));
    }

    /// <summary>Parses a sequence of event renderings; those that are not event XML are skipped.</summary>
    public static IReadOnlyList<SystemEvent> ParseAll(IEnumerable<string> xml)
    {
        var events = new List<SystemEvent>();
        foreach (var rendering in xml)
        {
            var parsed = Parse(rendering);
            if (parsed is not null) events.Add(parsed);
        }
        return events;
    }

    /// <summary>
    /// The event's data fields. Named EventData items keep their names; a UserData block
    /// (some logs write one instead) contributes its childless elements, in order.
    /// </summary>
    private static List<EventField> ReadData(XElement root)
    {
        var fields = new List<EventField>();
        var data = root.Element(Schema + "EventData");
        // EventData takes precedence; UserData is read only when no EventData element exists.
        data ??= root.Element(Schema + "UserData");
        if (data is null) return fields;

        // Descendants walks every depth, and skipping elements with children keeps only leaf
        // values, in document order.
        foreach (var element in data.Descendants())
        {
            if (element.HasElements) continue;

            // Inside EventData only the generic <Data> elements carry values.
            if (element.Name.LocalName != "Data" && data.Name.LocalName == "EventData") continue;

            // An EventData Data with no Name attribute gets an empty name and becomes positional,
            // reachable only through At.
            var name = element.Attribute("Name")?.Value
                ?? (data.Name.LocalName == "UserData" ? element.Name.LocalName : string.Empty);
            fields.Add(new EventField(name, element.Value));
        }
        return fields;
    }

    /// <summary>Event time rendering, read with the invariant culture and returned as UTC.</summary>
    private static DateTime? ParseSystemTime(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // AssumeUniversal treats an offset-free time as UTC, and AdjustToUniversal converts a time
        // that carries an offset to UTC.
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
            return null;

        // SpecifyKind marks the value as UTC so callers never see it as Local.
        return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
    }
}
