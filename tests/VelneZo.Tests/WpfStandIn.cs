// Loads the test stand-ins for WPF's assemblies and the Windows Forms message box (tests/WpfStandIn), which Linux lacks.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace VelneZo.Tests
{
    static class WpfStandIn
    {
        [ModuleInitializer]
        internal static void Register()
        {
            var context = new AssemblyLoadContext("wpf");
            AssemblyLoadContext.Default.Resolving += (_, name) =>
            {
                string file = Path.Combine(AppContext.BaseDirectory, "wpf", name.Name + ".dll");
                return File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
            };
        }
    }
}
