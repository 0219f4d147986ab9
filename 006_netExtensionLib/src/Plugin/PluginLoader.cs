/*
 * Finds public, non-abstract types that can be assigned to a requested type and creates instances
 * of them through their parameterless constructors. LoadTypes first scans the assemblies already
 * loaded in the current AppDomain. It then walks the .dll and .exe files in the base directory and
 * skips three kinds of file: names matching an ignore prefix, names matching an already loaded
 * assembly, and files without a CLI header. It loads the remaining files with Assembly.LoadFile.
 * GetAssignableAssemblies filters types one assembly at a time, and Activale turns the collected
 * types into instances, dropping any that fail to construct. Scans are serialized on an instance
 * lock, and errors on single files or assemblies are swallowed, so one bad file does not end the
 * scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
namespace netExtensionLib.Plugin
{
    public class PluginLoader
    {
        /// <summary>
        /// Process-wide default instance; assigning Current replaces it for every later caller,
        /// while instances obtained earlier keep their own lock.
        /// </summary>
        private static PluginLoader current = new PluginLoader();
        public static PluginLoader Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
            }
        }

        /// <summary>
        /// Serializes LoadTypes and ActivaleAll on this instance; ActivaleAll enters it again
        /// through LoadTypes, which Monitor allows on the same thread.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Resolved once, when the type is first used; every scan by every instance searches this
        /// directory.
        /// </summary>
        private static readonly string baseDir = GetBaseDir();

        /// <summary>
        /// Matched against bare file names with case-sensitive StartsWith, so an entry without a
        /// trailing dot, such as "lib", excludes any file whose name merely begins with those
        /// letters.
        /// </summary>
        private static string[] IgnorePattern { get; } = new string[] {
            "System.",
            "Microsoft.",
            "Accord.",
            "OxyPlot.",
            "SharpDX.",
            "SkiaSharp.",
            "Avalonia.",
            "HelixToolkit.",
            "K4os.",
            "NAudio.",
            "lib",
            "AvalonDock",
            "PdfSharp.",
            "Newtonsoft.Json",
            "SetupRu.",
            "SetupEn.",
            "SetupZh.",
            "DocumentFormat.OpenXml",
            "MahApps.Metro",
            "BouncyCastle.",
            "Xceed."
        };

        public async Task<IEnumerable<T>> ActivaleAllAsync<T>() where T : class
        {
            // Type discovery runs on a thread-pool thread, but the instances are still created
            // lazily by Activale when the caller enumerates the result.
            var types = await System.Threading.Tasks.Task.Run(() => LoadTypes(typeof(T)));
            return Activale<T>(types);
        }

        public IEnumerable<T> ActivaleAll<T>(SearchOption option = SearchOption.TopDirectoryOnly) where T : class
        {
            lock (_lock)
            {
                // Activale is an iterator, so only the type scan happens under the lock;
                // constructors run after the lock is released, as the returned sequence is
                // enumerated.
                return Activale<T>(LoadTypes(typeof(T), option));
            }
        }

        /// <summary>
        /// Nothing is constructed until enumeration, and enumerating the result twice constructs
        /// every plugin twice; null entries in types are skipped.
        /// </summary>
        public static IEnumerable<T> Activale<T>(IEnumerable<Type> types) where T : class
        {
            foreach (var i in types.Where(t => t != null))
            {
                var plugin = ActivaleOne<T>(i);
                if (plugin != null)
                {
                    yield return plugin;
                }
            }
        }

        /// <summary>
        /// Any exception from construction, and a result that is not a T, both become null, so
        /// Activale drops that type.
        /// </summary>
        private static T ActivaleOne<T>(Type type) where T : class
        {
            try
            {
                return Activator.CreateInstance(type) as T;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the PE layout: reads the header pointer stored at offset 0x3C, skips the
        /// signature and the COFF header fields, then skips 96 bytes of the optional header to
        /// reach the data directory table, whose entry 14 is the CLI header. A zero address there
        /// means the file holds no managed code.
        /// </summary>
        private bool IsManagedAssembly(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))
                    {
                        fs.Position = 0x3C;
                        var peHeaderPointer = binaryReader.ReadUInt32();

                        fs.Position = peHeaderPointer;
                        // These reads only advance the stream; their values are not used.
                        binaryReader.ReadUInt32();

                        binaryReader.ReadUInt16();
                        binaryReader.ReadUInt16();
                        binaryReader.ReadUInt32();
                        binaryReader.ReadUInt32();
                        binaryReader.ReadUInt32();
                        binaryReader.ReadUInt16();
                        binaryReader.ReadUInt16();

                        var position = Convert.ToUInt16(Convert.ToUInt16(fs.Position) + 96);
                        fs.Position = position;

                        uint[] dataDir = new uint[16];
                        uint[] dataSize = new uint[16];
                        // Reads directories 0 through 14 as address/size pairs; slot 15 of each
                        // array is never filled.
                        for (var count1 = 0; count1 <= 14; ++count1)
                        {
                            dataDir[count1] = binaryReader.ReadUInt32();
                            dataSize[count1] = binaryReader.ReadUInt32();
                        }

                        var com_tbl = dataDir[14];
                        if (com_tbl == 0)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }
            catch
            {
                // Any read failure, such as a file too short for these offsets, reports the file
                // as managed, so LoadTypes still tries Assembly.LoadFile and swallows that failure
                // instead.
                return true;
            }
        }

        /// <summary>
        /// Params overload that forwards to the list-returning version.
        /// </summary>
        public IEnumerable<Type> GetAssignableAssemblies(Type type, params Assembly[] assemblys)
        {
            return GetAssignableAssemblies(type, (IEnumerable<Assembly>)assemblys);
        }

        /// <summary>
        /// Gets the loadable types.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <exception cref="System.ArgumentNullException">assembly</exception>
        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When only some types fail to load, the types that did load are returned instead
                // of losing the whole assembly.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Gives the file-name part of CodeBase for ignore matching, or the assembly's display name
        /// when reading CodeBase throws.
        /// </summary>
        private static string GetAsmName(Assembly asm)
        {
            try
            {
                return Path.GetFileName(asm.CodeBase);
            }
            catch
            {
                return asm.FullName;
            }
        }

        public List<Type> GetAssignableAssemblies(Type type, IEnumerable<Assembly> assemblys)
        {
            List<Type> foundedPlugins = new List<Type>();


            // Dynamic assemblies are skipped. An exception inside one assembly ends the scan of
            // that assembly only, and types already added from it stay in the result.
            foreach (var item in assemblys.Where(a => !a.IsDynamic))
            {
                try
                {
                    string filename = GetAsmName(item);
                    if (NeedToIgnore(filename))
                    {
                        continue;
                    }

                    foreach (var b in GetLoadableTypes(item))
                    {
                        // Interfaces count as abstract, so they never qualify; type itself is
                        // included when it is a public concrete class.
                        if (b.IsPublic && !b.IsAbstract && type.IsAssignableFrom(b))
                        {
                            foundedPlugins.Add(b);
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
            return foundedPlugins;
        }

        private static string GetBaseDir()
        {
            try
            {
                // GetEntryAssembly can return null in some hosts, and an empty Location makes
                // FileInfo throw; both fall back to the AppDomain base directory.
                var f = new FileInfo(Assembly.GetEntryAssembly().Location);
                return f.Directory.FullName;
            }
            catch
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }          
        }
        /// <summary>
        /// Stops at the first matching prefix; the match is case-sensitive, so "system.foo.dll" is
        /// not ignored.
        /// </summary>
        public bool NeedToIgnore(string filename)
        {
            for (int i = 0; i < IgnorePattern.Length; i++)
            {
                if (filename.StartsWith(IgnorePattern[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public List<Type> LoadTypes(Type type, SearchOption option = SearchOption.TopDirectoryOnly)
        {
            lock (_lock)
            {
                List<Type> rsp = null;
                try
                {

                    // Snapshot taken before any file is loaded; assemblies loaded later in this
                    // call are not added to it.
                    var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                    rsp = new List<Type>();

                    // An error enumerating the directory lands in the outer catch, which returns
                    // rsp as far as it was filled.
                    var dllFiles = Directory.EnumerateFiles(baseDir, "*.dll", option);
                    var exeFiles = Directory.EnumerateFiles(baseDir, "*.exe", option);

                    rsp.AddRange(GetAssignableAssemblies(type, loadedAssemblies));

                    // Lower-cased file names of disk-backed loaded assemblies; a file matching one
                    // of them in any case is skipped, because its types were already collected
                    // from the loaded copy.
                    var loadedfiles = loadedAssemblies.Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location) &&  File.Exists(a.Location)).Select(a => Path.GetFileName(a.Location).ToLowerInvariant()).Distinct().ToArray();
                    // Sorted by full path, so files are loaded in a stable order between runs.
                    var files = dllFiles.Concat(exeFiles).Distinct().OrderBy(i => i);

                    foreach (var i in files)
                    {
                        try
                        {
                            var filename = Path.GetFileName(i);
                            if (NeedToIgnore(filename))
                            {
                                continue;
                            }

                            var fl = filename.ToLowerInvariant();
                            if(loadedfiles.Any(l=>l == fl))
                            {
                                continue;
                            }
                         
                            if(!IsManagedAssembly(i))
                            {
                                continue;
                            }

                            // Loads by exact path into the current domain; a failure here is
                            // swallowed and the file is skipped.
                            var a = Assembly.LoadFile(i);

                            rsp.AddRange(GetAssignableAssemblies(type, new[] { a }));
                        }
                        catch
                        {
                        }
                    }
                    return rsp;
                }
                catch
                {
                    // If GetAssemblies throws before rsp is assigned, this returns null rather
                    // than an empty list.
                    return rsp;
                }
            }
        }

    }
}
