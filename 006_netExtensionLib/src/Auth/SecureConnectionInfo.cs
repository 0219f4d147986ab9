/*
 * Holds a connection string together with the user name and password that protect it, and raises
 * PropertyChanged whenever a property is set. It stores itself encrypted: it serializes to UTF-8
 * text and passes that to AESEncryption under a password built from the user and password.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using netExtensionLib.Xml;

namespace netExtensionLib.Auth
{
    public class SecureConnectionInfo : INotifyPropertyChanged
    {
        string _connectionString = "server=127.0.0.1;user id=root;password=<password>;database=sd400;persistsecurityinfo=True;";
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                OnPropertyChanged();
            }
        }
        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                OnPropertyChanged();
            }
        }
        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged();
            }
        }
        public static string GetAesPass(string user, string pass)
        {
            // Joins both values with a slash, so user a and password b give a/b; together the pair
            // decides the key.
            return user + "/" + pass;
        }

        private static readonly UTF8Encoding ENCODING = new UTF8Encoding(true);

        public static SecureConnectionInfo Load(byte[] raw, string user, string pass)
        {
            var item = AESEncryption.DecryptSalted(raw, GetAesPass(user, pass));
            // Load needs the same user and pass that were in UserId and Password at Save time, or
            // the derived key differs.
            return ENCODING.GetString(item).StringDeserializeAs<SecureConnectionInfo>();
        }
        public byte[] Save()
        {
            var item = ENCODING.GetBytes(this.StringSerializeAs());
            return AESEncryption.EncryptSalted(item, GetAesPass(UserId, Password));
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills propertyName with the name of the calling property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
