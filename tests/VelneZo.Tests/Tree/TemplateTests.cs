// Scheme templates as MainWindow loads/saves them; LoadFromFileDefTemplates names WPF's MessageBox, so its two calls are made directly.
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VelneZo.Tests.Tree
{
    /// <summary>
    /// Each test drives TemplateEditor through its static members, so the device one test selects
    /// stays selected for the next. Tests run one at a time because of the assembly's
    /// CollectionBehavior setting.
    /// </summary>
    public class TemplateTests
    {
        [Fact]
        public void UserSchemeTemplateIsSavedAndLoadedAtNextStart()
        {
            // The save file sits in the working directory. Deleting it first means no file left by
            // an earlier run gets loaded.
            File.Delete("VelnezoAlternativeTemplates.xml");
            TemplateEditor.ChangeTransCollections(VelnezoDevices.VelneZo6);
            TemplateEditor.LoadFromFile();
            var user = new MeasureTestTemplate(VelnezoDevices.VelneZo6)
            { Input = TransPhaseID.A, Output = TransPhaseID.C, TestType = TestTypeIndex.SHORT, IsUserTemplate = true };
            user.Shorted.Add(TransPhaseID.a1);
            user.Shorted.Add(TransPhaseID.b1);
            TemplateEditor.GetTransTemplate("P3_W2_Dy1").Tests.Add(user);
            TemplateEditor.SaveToFile();

            // Repeats the opening calls, now with the saved file present, as a fresh start would
            // make them.
            TemplateEditor.ChangeTransCollections(VelnezoDevices.VelneZo6);
            TemplateEditor.LoadFromFile();

            var loaded = TemplateEditor.GetTransTemplate("P3_W2_Dy1").Tests.Last();
            Assert.True(loaded.IsUserTemplate);
            // The loaded test is a different object, so the two are compared by name. The name
            // covers input, output, test type and both shorted terminals.
            Assert.Equal(user.MeasureToString(TestNameTypeIndex.IEC_CIGRE), loaded.MeasureToString(TestNameTypeIndex.IEC_CIGRE));
            File.Delete("VelnezoAlternativeTemplates.xml");
        }

        [Fact]
        public void TestIsNamedByTheChosenLabelingStandard()
        {
            var shorted = new MeasureTestTemplate(VelnezoDevices.VelneZo6) { Input = TransPhaseID.A, Output = TransPhaseID.C, TestType = TestTypeIndex.SHORT };
            shorted.Shorted.Add(TransPhaseID.a1);
            shorted.Shorted.Add(TransPhaseID.b1);
            var grounded = new MeasureTestTemplate(VelnezoDevices.VelneZo6) { Input = TransPhaseID.A, Output = TransPhaseID.a1, TestType = TestTypeIndex.IIW };
            grounded.Grounded.Add(TransPhaseID.N);
            // A clone has its own terminal lists: clearing them leaves the original's name as it was.
            ((MeasureTestTemplate)grounded.Clone()).Grounded.Clear();

            // Select is lazy, so the names are built only when Assert.Equal walks the sequence.
            var names = new[] { TestNameTypeIndex.IEC_CIGRE, TestNameTypeIndex.VDE_CIGRE, TestNameTypeIndex.IEEE }
                .Select(labeling => (shorted.MeasureToString(labeling), grounded.MeasureToString(labeling)));

            // Worked through: under VDE/CIGRE, A, C, a1 and b1 become U, W, u1 and v1, and IIW
            // becomes ICIW. Under IEEE they become H1, H3, X1 and X2, IIW becomes TA, and the
            // grounded N becomes H0.
            Assert.Equal(new[] { ("A-C [short a1-b1]", "A-a1 [IIW, GND N]"), ("U-W [short u1-v1]", "U-u1 [ICIW, GND N]"), ("H1-H3 [short X1-X2]", "H1-X1 [TA, GND H0]") }, names);
        }

        [Fact]
        public void DefaultTemplatesFileIsWrittenAndReadBack()
        {
            // A new temporary folder for each run keeps the export from meeting an older file.
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "DefaultTemplates.xml");
            var defaults = TemplateEditor.TransTemplates;

            ConverterTransXML.ExportXML(file, defaults);
            var imported = ConverterTransXML.Import(file, defaults);

            // Only the order of template indexes and the total count of tests are compared, not
            // each test's fields.
            Assert.Equal(defaults.Select(t => t.Index), imported.Select(t => t.Index));
            Assert.Equal(defaults.Sum(t => t.Tests.Count), imported.Sum(t => t.Tests.Count));
        }

        [Fact]
        public void EverySchemePictureTheTemplatesNameIsShippedAndAJpgIsShownFromItsPath()
        {
            foreach (var device in new[] { VelnezoDevices.VelneZo6, VelnezoDevices.VelneZo7 })
            {
                TemplateEditor.ChangeTransCollections(device);
                // Gathers each test's picture and each template's own picture, skipping null
                // paths.
                var paths = TemplateEditor.TransTemplates.SelectMany(t => t.Tests.Select(test => test.ImgPath).Append(t.ImgPath)).Where(p => p != null);
                // Splitting on both separators takes the file name from Windows-style paths on
                // Linux too. Distinct checks each picture once, and the name serves as the failure
                // message.
                foreach (string name in paths.Select(p => p.Split('\\', '/').Last()).Distinct())
                    Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Images", name)), name);
            }
            string jpg = Path.Combine(AppContext.BaseDirectory, "Images", "a.jpg");
            // A .jpg path comes back unchanged.
            Assert.Equal(jpg, Utilities.Svg2BmpConvertor(jpg, false));
        }
    }
}
