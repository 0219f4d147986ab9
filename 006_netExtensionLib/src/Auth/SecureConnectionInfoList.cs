/*
 * Keeps a list of encrypted SecureConnectionInfo blobs that is saved to and read from a file
 * through the serialization extensions, and finds a connection string for a given user and
 * password. GetConnection deserializes the file, tries each blob with those credentials and
 * returns the first match. Check and CheckAsync wrap it with a file-existence flag. Default paths
 * sit next to the entry assembly unless FixedPath is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using netExtensionLib.Xml;

namespace netExtensionLib.Auth
{
    public class SecureConnectionCheckResult
    {
        public string ConnectionString { get; set; }
        /// <summary>
        /// True only when a non-empty connection string was found.
        /// </summary>
        public bool Sucess { get { return !string.IsNullOrEmpty(ConnectionString); } }
        public bool IsSupported { get; set; }
    }
    public class SecureConnectionInfoList
    {
        public const string APP_CONFIG = "config-editor.ecs";
        public const string APP_MONITOR = "monitor.ecs";
        public static string FixedPath { get; set; }
        /// <summary>
        /// Путь к файлу приложения
        /// </summary>
        public static string ConfigPath
        {
            // A non-empty FixedPath is returned for both this and MonitorPath, so the two then
            // name the same file.
            get
            {
                if (string.IsNullOrEmpty(FixedPath))
                    return Path.Combine(GetBaseDir(), APP_CONFIG);
                return FixedPath;
            }
        }
        /// <summary>
        /// Путь к файлу приложения
        /// </summary>
        public static string MonitorPath
        {
            get
            {
                if (string.IsNullOrEmpty(FixedPath))
                    return Path.Combine(GetBaseDir(), APP_MONITOR);
                return FixedPath;
            }
        }
        /// <summary>
        /// Each entry is one SecureConnectionInfo encrypted with its own UserId and Password, so
        /// every entry needs its own credentials to read.
        /// </summary>
        public List<byte[]> Items { get; set; } = new List<byte[]>();
        public void Append(params SecureConnectionInfo[] items)
        {
            // The cast selects the IEnumerable overload. Without it the array would bind to this
            // params overload again and recurse.
            Append((IEnumerable<SecureConnectionInfo>)items);
        }
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }
        public void Append(IEnumerable<SecureConnectionInfo> items)
        {
            foreach (var item in items)
                Items.Add(item.Save());
        }
        public static string GetBaseDir()
        {
            var file = new FileInfo(Assembly.GetEntryAssembly().Location);
            return file.Directory.FullName;
        }
        public void Save(string filePath)
        {
            SerializationExtension.FileSerializeAs(this, filePath);
        }
        public static async Task<SecureConnectionCheckResult> CheckAsync(string path, string user, string pass)
        {
            return await Task.Run(() => Check(path, user, pass));
        }
        public static bool Supported(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        public static SecureConnectionCheckResult Check(string path, string user, string pass)
        {
            // IsSupported reflects only whether the file exists. A missing file leaves
            // ConnectionString null and Sucess false.
            var result = new SecureConnectionCheckResult()
            {
                IsSupported = File.Exists(path)
            };
            if (result.IsSupported)
                result.ConnectionString = GetConnection(path, user, pass);
            return result;
        }
        /// <summary>
        /// Получить строку подключения из зашифрованных данных в файле
        /// </summary>
        /// <param name="path"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        public static string GetConnection(string path, string user, string pass)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                var result = SerializationExtension.FileDeserializeAs<SecureConnectionInfoList>(path);
                if (result == null)
                    return null;
                // Each blob is tried in turn, and blobs that fail to decrypt or deserialize are
                // skipped by the empty catch. A blob counts only when its stored UserId and
                // Password equal the given ones exactly.
                foreach (var rawItem in result.Items)
                    try
                    {
                        var item = SecureConnectionInfo.Load(rawItem, user, pass);
                        if (item != null)
                            if (item.UserId == user && item.Password == pass)
                                return item.ConnectionString;
                    }
                    catch
                    {

                    }
                // Null stands alike for a missing file, an unreadable file and no matching entry.
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
