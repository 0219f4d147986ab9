/*
 * Holds an editable title, description and category for a database, raises PropertyChanged with
 * the property's name on each set, and turns itself into XML text or UTF-8 bytes and back. The
 * category starts as the "default" value, and the list of offered categories comes from
 * DatabaseDescriptionCategory and is not written to XML. Binary save and load only wrap the XML
 * path in one fixed encoding, so SaveBinary and LoadBinary must stay paired.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using netExtensionLib.Xml;

namespace netExtensionLib.DatabaseInfo
{
    /// <summary>
    /// String constants for database categories; Category stores one of them as plain text, and the
    /// shown setter accepts any string.
    /// </summary>
    public class DatabaseDescriptionCategory
    {
        public const string Default = "default";
        public const string Site = "site";
        public const string SiteBlank = "site-blank";
        public const string Test = "test";


        /// <summary>
        /// Yields the categories in a fixed order with Default last; each call makes a new
        /// iterator, so Categories can be enumerated again and again.
        /// </summary>
        public static IEnumerable<string> All()
        {
            yield return Site;    
            yield return SiteBlank;
            yield return Test;
            yield return Default;
        }
    }


    public class DatabaseDescription
    {
        public const string STRING_IDENTIFIER = "DATABASE-INFO-ABSTRACT-DB";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes a set with no subscribers do nothing beyond storing
        /// the value.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Название базы данных
        /// </summary>
        private string title;

        /// <summary>
        /// Подробное описание базы данных. Может быть HTML в UTF8
        /// </summary>
        private string _description;

        /// <summary>
        /// Название базы данных
        /// </summary>
        public string Title
        {
            get => title;
            set { title = value; OnPropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// Подробное описание базы данных. Может быть HTML в UTF8
        /// </summary>
        public string Description 
        {
            get => _description;
            set {  _description = value; OnPropertyChanged(nameof(Description)); }
        }


        /// <summary>
        /// Категория базы данных
        /// </summary>
        public string Category
        {
            get => _category;
            set { _category = value;  OnPropertyChanged(nameof(Category)); }
        }

        /// <summary>
        /// Доступные категории базы данных
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> Categories => DatabaseDescriptionCategory.All();



        #region _ Serialization _ 

        public string SaveAsXml()
        {
            return SerializationExtension.StringSerializeAs<DatabaseDescription>(this);
        }

        public static DatabaseDescription LoadAsXml(string xml)
        {
            return SerializationExtension.StringDeserializeAs<DatabaseDescription>(xml);
        }


        /// <summary>
        /// The true flag only makes GetPreamble return a BOM; GetBytes and GetString here neither
        /// add nor strip one, so SaveBinary gives the raw UTF-8 bytes of the XML text.
        /// </summary>
        private static readonly Encoding ENCODING = new UTF8Encoding(true);  // utf8

        public byte[] SaveBinary()
        {
            return ENCODING.GetBytes(SaveAsXml());
        }

        public static DatabaseDescription LoadBinary(byte[] data)
        {
            return LoadAsXml(ENCODING.GetString(data));
        }

        #endregion

        /// <summary>
        /// The field initializer makes a new instance report "default" as its category before any
        /// set.
        /// </summary>
        private string _category = DatabaseDescriptionCategory.Default;
    }
}
