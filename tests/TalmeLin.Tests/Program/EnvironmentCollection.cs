namespace TalmeLin.Tests.Program;

/// <summary>Tests that set process-wide state (environment variables, current folder, console) run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class EnvironmentCollection
{
    public const string Name = "Environment";
}
