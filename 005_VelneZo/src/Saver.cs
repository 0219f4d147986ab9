// File-name helpers the main window (archive names) and the report window (temporary files) call.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace JalvaRel.FileHelper
{
    public static class Saver
    {
        public static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            return Regex.Replace(name, string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars), "_");
        }

        public static string GenerateTempFilePath(string extension) =>
            Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension.TrimStart('.'));
    }
}
