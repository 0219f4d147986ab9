// File-name helpers the main window (archive names) and the report window (temporary files) call.
using System;
using System.IO;

namespace JalvaRel.FileHelper
{
    public static class Saver
    {
        public static string MakeValidFileName(string name) => VelneZo.ForTesting.TestReportWnd.MakeValidFileName(name);

        public static string GenerateTempFilePath(string extension) =>
            Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension.TrimStart('.'));
    }
}
