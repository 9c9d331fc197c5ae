using System;
using System.IO;
using System.Runtime.CompilerServices;

static class TestData
{
    // Every test run keeps its saves and settings in a folder of its own.
    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("SELVANEX_DATA", Path.Combine(Path.GetTempPath(), "selvanex-tests-" + Guid.NewGuid().ToString("N"), "data"));
    }
}
