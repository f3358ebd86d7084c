// The engine stand-in keeps one world per process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host reads the game's statics as they start, before a test that needs no host touches them.</summary>
static class Startup
{
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void ReadStatics() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle); }
}
