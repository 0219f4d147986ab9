/*
 * Exercises several netExtensionLib helpers: a per-user store of connection strings, least-squares
 * fitting and Gauss elimination, Newton root finding, WAV writing, a sequential-layout class
 * serializer, plugin activation, two-dimensional array flattening, and DatabaseDescription
 * round-tripping. Each test is self-contained. The file-based ones write to a unique temporary
 * path and delete it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using netExtensionLib.Array;
using netExtensionLib.Asqr;
using netExtensionLib.Audio;
using netExtensionLib.Auth;
using netExtensionLib.Binary;
using netExtensionLib.DatabaseInfo;
using netExtensionLib.Equations;
using netExtensionLib.Plugin;
using Xunit;

namespace VelneZo.Tests.Lib006
{
    /// <summary>
    /// PluginLoader must activate only GoodPlugin. AbstractPlugin cannot be created, and
    /// FailingPlugin's constructor throws, so both are left out of the single result.
    /// </summary>
    public interface ITestPlugin { }
    public class GoodPlugin : ITestPlugin { }
    public abstract class AbstractPlugin : ITestPlugin { }
    public class FailingPlugin : ITestPlugin { public FailingPlugin() => throw new InvalidOperationException(); }

    [StructLayout(LayoutKind.Sequential)]
    public class Inner { private short code; public short Code { get => code; set => code = value; } }

    /// <summary>
    /// The serialized size is the int (4 bytes), the nested Inner's short (2) and three floats
    /// (12), giving 18 bytes, as checked in StructClassSerializerRoundTrips.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Record
    {
        private int number;
        private Inner inner = new Inner();
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] private float[] values = new float[3];
        public int Number { get => number; set => number = value; }
        public Inner Inner => inner;
        public float[] Values => values;
    }

    /// <summary>
    /// The Record field starts null and is created on load. The string field is not written by the
    /// serializer, and the arrays hold two bools and two chars.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Mixed
    {
        private Record record;
        private string name = "ab";
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] private bool[] on = new bool[2];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] private char[] code = new char[2];
        private int last;
        public Record Record { get => record; set => record = value; }
        public bool[] On => on;
        public char[] Code => code;
        public int Last { get => last; set => last = value; }
    }

    public class LibraryTests
    {
        [Fact]
        public void ConnectionStoreFindsEntryOnlyForItsOwnUser()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ecs");
            var list = new SecureConnectionInfoList();
            // Two users share one file. GetConnection must return an entry only for a matching
            // user and password pair.
            list.Append(new SecureConnectionInfo { UserId = "op", Password = "1", ConnectionString = "server=127.0.0.1;a" },
                        new SecureConnectionInfo { UserId = "adm", Password = "2", ConnectionString = "server=127.0.0.1;b" });
            list.Save(path);
            Assert.Equal("server=127.0.0.1;b", SecureConnectionInfoList.GetConnection(path, "adm", "2"));
            Assert.Null(SecureConnectionInfoList.GetConnection(path, "adm", "1"));
            // For a file that does not exist, Check reports neither support nor success.
            var missing = SecureConnectionInfoList.Check(path + ".none", "op", "1");
            Assert.False(missing.IsSupported || missing.Sucess);
            File.Delete(path);
        }

        [Fact]
        public void LeastSquaresFitsPolynomial()
        {
            var nodes = new double[2, 5];
            // The five nodes lie exactly on y = 1 + 2x − 3x² for x from −2 to 2, so the fit
            // returns 1, 2 and −3. At x = 4 the curve gives 1 + 8 − 48 = −39.
            for (int i = 0; i < 5; i++) { nodes[0, i] = i - 2; nodes[1, i] = 1 + 2 * (i - 2) - 3 * (i - 2) * (i - 2); }
            var fit = new ASqr(nodes, 5, 1, 1, 1, 3);
            Assert.Equal(new[] { 1d, 2, -3 }, fit.Tx.Select(x => Math.Round(x, 9)));
            Assert.Equal(-39, fit.Fi(4), 6);
            // A zero on the diagonal with a negative entry below it: the pivot is the larger magnitude.
            var g = new Gauss(new double[,] { { 0, 1 }, { -1, 1 } }, new double[] { 1, 0 }, 2);
            // The system is x1 = 1 and −x0 + x1 = 0, so both unknowns are 1.
            Assert.Equal((1d, 1d), (g.GetX(0), g.GetX(1)));
        }

        [Fact]
        public void NewtonFindsRootOrGivesNull()
        {
            // Starting from 1, x² − 2 converges to √2. x² + 1 has no real root, so it gives null,
            // and a function that throws also gives null rather than an exception.
            Assert.Equal(Math.Sqrt(2), NewtonOne.TrySolve(x => x * x - 2, 1).Value, 4);
            Assert.Null(NewtonOne.TrySolve(x => x * x + 1, 1));
            Assert.Null(NewtonOne.TrySolve(x => throw new InvalidOperationException(), 1));
        }

        [Fact]
        public void WaveFileHasPcmHeaderAndSamples()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // Two 16-bit mono samples follow the 44-byte header, making 48 bytes. The RIFF size is
            // 48 − 8 = 40, the byte rate is 8000 × 2 = 16000, and the data size is 4. The second
            // sample, −2, sits at offset 46.
            WaveSaver.SaveToWave(new short[] { 1, -2 }, path, 8000);
            var b = File.ReadAllBytes(path);
            Assert.Equal("RIFF|WAVE|fmt |data", string.Join("|", new[] { 0, 8, 12, 36 }.Select(o => System.Text.Encoding.ASCII.GetString(b, o, 4))));
            Assert.Equal((48, 40, 8000, 16000, 4), (b.Length, BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 24), BitConverter.ToInt32(b, 28), BitConverter.ToInt32(b, 40)));
            Assert.Equal(-2, BitConverter.ToInt16(b, 46));
            File.Delete(path);
        }

        [Fact]
        public void StructClassSerializerRoundTrips()
        {
            var r = new Record { Number = 42 };
            r.Inner.Code = -3;
            r.Values[2] = 1.5f;
            var bytes = StructClassSerializer.Save(r);
            Assert.Equal(4 + 2 + 12, bytes.Length);
            var back = StructClassSerializer.Load<Record>(bytes);
            Assert.Equal((42, (short)-3, 1.5f), (back.Number, back.Inner.Code, back.Values[2]));
            // A nested class created on load, bool and char arrays, and a string field that is not written.
            var m = new Mixed { Record = r, Last = 7 };
            m.On[1] = true;
            m.Code[1] = 'Ж';
            // Non-ASCII chars such as 'Ж' must survive the round trip, and the nested Record must
            // be rebuilt.
            var mb = StructClassSerializer.Load<Mixed>(StructClassSerializer.Save(m));
            Assert.Equal((42, true, 'Ж', 7), (mb.Record?.Number ?? 0, mb.On[1], mb.Code[1], mb.Last));
        }

        [Fact]
        public void PluginLoaderActivatesConcreteTypes()
        {
            var found = PluginLoader.Current.ActivaleAll<ITestPlugin>().ToList();
            Assert.IsType<GoodPlugin>(Assert.Single(found));
            // Assembly names starting with "System." are skipped when plugins are searched.
            Assert.True(PluginLoader.Current.NeedToIgnore("System.Foo.dll"));
        }

        [Fact]
        public void ArraysConvertBothWays()
        {
            var a = new[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            // As documented: MultiToSingle varies the first index fastest, SingleToMulti the second.
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6 }, a.MultiToSingle());
            // SingleToMulti(2, 3) fills the array row by row, giving back the original a.
            Assert.Equal(a, new[] { 1, 2, 3, 4, 5, 6 }.SingleToMulti(2, 3));
        }

        [Fact]
        public void DatabaseDescriptionRoundTripsAsBinaryXml()
        {
            var d = new DatabaseDescription { Title = "T", Description = "<b>d</b>" };
            var back = DatabaseDescription.LoadBinary(d.SaveBinary());
            // Category is never set, so it compares as its default on both sides. The markup
            // inside Description must come back intact.
            Assert.Equal((d.Title, d.Description, d.Category), (back.Title, back.Description, back.Category));
        }
    }
}
