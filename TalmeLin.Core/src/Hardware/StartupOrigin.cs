namespace TalmeLin.Core.Hardware;

/// <summary>
/// Where a CurrentStartup-section entry was registered from, machine-independently.
/// </summary>
public enum StartupOrigin
{
    /// <summary>HKLM\Software\Microsoft\Windows\CurrentVersion\Run (machine-wide).</summary>
    RunKeyMachine,
    /// <summary>HKCU\Software\Microsoft\Windows\CurrentVersion\Run (per-user).</summary>
    RunKeyUser,
    /// <summary>A common-startup folder (\[Machine\] Common Startup or \[User\] Startup).</summary>
    StartupFolderMachine,
    /// <summary>
    /// The per-user startup folder; it is kept distinct from the machine-wide folder so that the
    /// origin records scope.
    /// </summary>
    StartupFolderUser,
    /// <summary>An enabled Task Scheduler logon/startup task.</summary>
    LogonTask,
}
