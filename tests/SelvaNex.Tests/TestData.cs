using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine's loop and objects are one for the whole process, as in the engine itself.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestData
{
    // Every test run keeps its saves and settings in a folder of its own.
    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("SELVANEX_DATA", Path.Combine(Path.GetTempPath(), "selvanex-tests-" + Guid.NewGuid().ToString("N"), "data"));
    }
}
