/*
 * Immutable value-equality record holding a support status, with optional last supported day,
 * remaining days, EsuStatus text and note.
 */
namespace TalmeLin.Core.Observations;

public sealed record WindowsSupport(
    SupportStatus Status,
    DateOnly? LastSupportedDay,
    int? DaysRemaining,
    string? EsuStatus,
    string? Note);
