namespace TalmeLin.Tests.Program;

/// <summary>
/// Tests that set process-wide state (environment variables, current folder, console) or use the
/// sender run one at a time. The sender reads its settings once, so the collection's
/// <see cref="FakeSignIn"/> points them at this machine before any of these tests runs.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class EnvironmentCollection : ICollectionFixture<FakeSignIn>
{
    public const string Name = "Environment";
}
