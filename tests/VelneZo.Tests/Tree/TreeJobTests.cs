// Tree jobs as MainWindow's handlers call TreeEditor; on Linux the code's "\" is a name character, so the working directory ends in "/" to keep the tree in it.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using VelneZo.Properties;
using Xunit;

namespace VelneZo.Tests.Tree
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because they all change
    /// the shared Settings.Default and the static TreeEditor state.
    /// </summary>
    [Collection("Settings")]
    public class TreeJobTests : IDisposable
    {
        private readonly string oldDir = Settings.Default.WorkingDirectory;
        private readonly string wd = Directory.CreateTempSubdirectory().FullName + "/";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own working
        /// directory.
        /// </summary>
        public TreeJobTests() => Settings.Default.WorkingDirectory = wd;

        /// <summary>
        /// Resets shared state that would otherwise leak into the next test: the working directory,
        /// the sort order that one test changes, and the static transformer list.
        /// </summary>
        public void Dispose()
        {
            Settings.Default.WorkingDirectory = oldDir;
            TreeEditor.SetShemaSortType(TestSortType.A_Z);
            TreeEditor.Transformers.Clear();
            Directory.Delete(wd, true);
        }

        private static Transformer AddTrans(string name)
        {
            // The type comes from the "P3_W2_Yd11" template; the load test checks that its index
            // survives saving.
            var trans = new Transformer { Name = name, Manufacturer = "ABB", SerialNo = "42", Year = "1999", Location = "Sub 1", TransType = TemplateEditor.GetTransTemplate("P3_W2_Yd11") };
            TreeEditor.AddTrans(trans);
            return trans;
        }

        private static TransTest AddTest(Transformer trans, int template, int hour)
        {
            // A negative template index gives a test without a template; the hour sets both the
            // name "Test <hour>" and a distinct creation time.
            var test = new TransTest { Owner = trans, Name = "Test " + hour, CreationTime = new DateTime(2020, 1, 1, hour, 0, 0), TestTemplate = template < 0 ? null : trans.TransType.Tests[template] };
            TreeEditor.AddTest(trans, test);
            return test;
        }

        [Fact]
        public void AddedTransformerIsInTheTreeLoadedFromTheWorkingDirectory()
        {
            AddTrans("T1");

            TreeEditor.LoadTree();

            var loaded = Assert.Single(TreeEditor.Transformers);
            // Only the end of the loaded name is compared.
            Assert.EndsWith("T1", loaded.Name);
            Assert.Equal(("ABB", "42", "1999", "Sub 1"), (loaded.Manufacturer, loaded.SerialNo, loaded.Year, loaded.Location));
            Assert.Equal(TransTypeIndex.P3_W2_Yd11, loaded.TransType.Index);
        }

        [Fact]
        public void TestAddedFromATemplateIsSavedWithItsScheme()
        {
            var trans = AddTrans("T1");
            var test = AddTest(trans, 6, 10);

            Assert.Same(test, Assert.Single(trans.Members));
            var info = new XmlDocument();
            info.Load(TreeEditor.TestPath(test) + @"\testinfo.xml");
            var saved = TemplateEditor.GetTest(info.SelectSingleNode("/VelnezoAppData/TestInfo/Test"));
            // The saved Test node is parsed back and its measurement list compared as text with
            // the template it was made from.
            Assert.Equal(test.TestTemplate.MeasureToString(TestNameTypeIndex.IEC_CIGRE), saved.MeasureToString(TestNameTypeIndex.IEC_CIGRE));
        }

        [Fact]
        public void ImportedFileThatCannotBeCopiedIsReportedAndLeavesTheTest()
        {
            var test = AddTest(AddTrans("T1"), 6, 10);
            var measure = new Measurement(new DateTime(2020, 1, 1, 10, 5, 0), DataType.Import, new System.Collections.Generic.List<MeasurePoint>());
            TreeEditor.AddMeasure(test, measure);

            // The source file does not exist, so the copy fails, and the measurement added above
            // is removed from the test.
            Assert.ThrowsAny<IOException>(() => TreeEditor.ImportMeasureFile(wd + "missing.xfra", measure));
            Assert.Empty(test.Members);
        }

        [Fact]
        public void TestNamedWithAShortDateGetsOneFolder()
        {
            var trans = AddTrans("T1");
            var test = new TransTest { Owner = trans, Name = "I-1 12/13/2026", CreationTime = new DateTime(2026, 12, 13) };

            TreeEditor.AddTest(trans, test);

            // Slashes in the name become underscores and the creation time is appended as
            // yyyyMMddHHmmss: "I-1 12/13/2026" on 2026-12-13 00:00 gives "I-1
            // 12_13_2026_20261213000000".
            Assert.Equal("I-1 12_13_2026_20261213000000", test.Folder);
        }

        [Fact]
        public void RenamedTransformerKeepsItsDataAndAFailedRenameChangesNothing()
        {
            var trans = AddTrans("T1");
            AddTrans("T3");

            // The new name is saved only when the folder rename succeeded, so the reload below
            // finds T2.
            if (TreeEditor.RenameTrans(trans.Name, "T2"))
            {
                trans.Name = "T2";
                TreeEditor.SaveTransInfo(trans);
            }
            // T3 already exists, so this rename fails and both transformers remain.
            Assert.False(TreeEditor.RenameTrans("T2", "T3"));
            TreeEditor.LoadTree();

            var loaded = TreeEditor.Transformers.Single(t => t.Name.EndsWith("T2"));
            Assert.Equal(("ABB", "42"), (loaded.Manufacturer, loaded.SerialNo));
            Assert.Equal(2, TreeEditor.Transformers.Count);
        }

        [Fact]
        public void DeletedTestLeavesTheTreeAndTheDisk()
        {
            var trans = AddTrans("T1");
            var gone = AddTest(trans, 0, 10);
            var kept = AddTest(trans, 1, 11);

            TreeEditor.DeleteTest(gone);

            Assert.Same(kept, Assert.Single(trans.Members));
            Assert.False(Directory.Exists(TreeEditor.TestPath(gone)));
            Assert.True(Directory.Exists(TreeEditor.TestPath(kept)));
        }

        [Fact]
        public void TreeReloadsWithTheChosenSortOrder()
        {
            var trans = AddTrans("T1");
            // Templates 3, 1, none and 1 at hours 10, 11, 9 and 12 make the two sort orders give
            // different sequences.
            foreach (var test in new[] { AddTest(trans, 3, 10), AddTest(trans, 1, 11), AddTest(trans, -1, 9), AddTest(trans, 1, 12) })
            {
                // Linux reads a test from <transformer folder>/<test folder>\testinfo.xml: move what AddTest wrote there.
                string nested = Path.Combine(TreeEditor.TransPath(trans), test.Folder);
                Directory.Move(TreeEditor.TestPath(test), nested);
                File.Move(TreeEditor.TestPath(test) + @"\testinfo.xml", nested + @"\testinfo.xml");
                // A measurement file that cannot be read is skipped; its test still loads.
                File.WriteAllText(Path.Combine(nested, "20200101100000.ms"), "broken");
            }

            TreeEditor.SetShemaSortType(TestSortType.Shema);
            TreeEditor.LoadTree();
            // Shema order groups tests by template, template 1 before 3, oldest first within a
            // group, and puts the test without a template last.
            Assert.Equal(new[] { "Test 11", "Test 12", "Test 10", "Test 9" }, TreeEditor.Transformers[0].Members.Select(t => t.Name));

            TreeEditor.SetShemaSortType(TestSortType.DateDown);
            TreeEditor.LoadTree();
            // DateDown sorts newest first, whatever the template.
            Assert.Equal(new[] { "Test 12", "Test 11", "Test 10", "Test 9" }, TreeEditor.Transformers[0].Members.Select(t => t.Name));
        }

        [Fact]
        public void TransformerThatCannotBeSavedIsReportedAndNotAdded()
        {
            File.WriteAllText(wd + "file", "");
            // A plain file stands where the working directory should be, so no folder can be
            // created under it.
            Settings.Default.WorkingDirectory = wd + "file/";

            Assert.Throws<IOException>(() => AddTrans("T1"));
            // A transformer that could not be saved is not added to the tree.
            Assert.Empty(TreeEditor.Transformers);
        }
    }
}
