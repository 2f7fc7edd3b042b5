/*
 * Records a label from BuildLabel and the current process id at construction.
 */
using System;

/// <summary>Describes the current app session.</summary>
internal sealed partial class SessionInfo
{
    private readonly string label;

    private readonly int processId = Environment.ProcessId;

    public SessionInfo()
    {
        label = BuildLabel();
    }
}
