// Every test run keeps the program's saved user settings in a folder of its own, not in the user.config that all runs of testhost share.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Settings.Default and the analysis bands are shared by the whole test process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneZo.Tests
{
    static class UserSettings
    {
        [ModuleInitializer]
        internal static void Isolate() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }
}
