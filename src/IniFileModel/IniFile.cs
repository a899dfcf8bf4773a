/*
 * Keeps application settings in an XML document laid out like an INI file, with named section
 * elements holding named entry elements. The file lives under the user's application data folder,
 * in a folder for the company, then the product, then the environment. Initialise takes the
 * environment from the "env" command-line parameter and loads the file, first copying an embedded
 * default into place when the file does not exist. All state is static and shared: the typed Read
 * and Write helpers build on ReadString and WriteString, which find nodes by XPath built from
 * section and entry names. Changes stay in memory and mark the document dirty until Write saves
 * the whole document, and file errors are shown in message boxes instead of being thrown.
 */
namespace ZalveRo.IniFileModel
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System.Windows.Forms;
    using ZalveRo.CommandLineModel;
    using ZalveRo.ResourceModel.Strings;

    public class IniFile
    {
        #region Fields
        /// <summary>
        /// Text stored in place of an empty value. ReadString turns it back into an empty string,
        /// so an empty value written by WriteString reads back as empty.
        /// </summary>
        private const string EMPTY_STRING = "\"\"";
        #endregion
        #region Constants
        /// <summary>
        /// Default that ReadInt returns when the version entry is missing or not a number; Read
        /// then rejects the file.
        /// </summary>
        public const int BAD_VERSION = -1;
        /// <summary>
        /// Format version stamped into the file on every successful load; files that report a
        /// higher version are rejected.
        /// </summary>
        public const int WRITE_VERSION = 1;
        public const string FILE_EXTENSION = ".xml";
        public const string DEFAULT_DIR = "default";
        public const string SECTION = "section";
        public const string NAME = "name";
        public const string ENTRY = "entry";
        public const string DEFAULT = "default";
        public const string LANGUAGE_DEFAULT = "en-GB";
        public const string TRUE = "true";
        public const string FALSE = "false";
        public const string YES = "yes";
        public const string NO = "no";
        #endregion //constants
        #region Section Constants
        /// <summary>
        /// Section names, with the names of the entries they hold indented beneath them; Read uses
        /// thisFile/version.
        /// </summary>
        public const string THIS_FILE = "thisFile";
            public const string VERSION = "version";
        public const string STARTUP = "startup";
            public const string LANGUAGE = "language";
        public const string MAIN_FORM = "mainForm";
            public const string WINDOW_POSITION = "windowPosition";
        public const string OPTIONS = "options";
            public const string BINARY_PATH = "binaryPath";
            public const string READ_CONFIG_PATH = "readConfigPath";
            public const string DEBUG = "debug";
        #endregion
        #region Private Variables
        /// <summary>
        /// Built one folder at a time by Read and ends as the full file path, which Write and
        /// WriteBasicIniFile then use.
        /// </summary>
        private static string path;
        /// <summary>
        /// True only once the file has loaded and its version is accepted; until then reads return
        /// their defaults and Write does nothing.
        /// </summary>
        private static bool initialised = false;
        private static bool dirty = false;
        private static XmlDocument xmlDocument;
        private static Encoding encoding = Encoding.UTF8;
        #endregion //variables
        #region Properties
        /// <summary>
        /// Version found in the file, kept before Read overwrites the entry with writeVersion.
        /// </summary>
        private static int readVersion;
        public static int ReadVersion
        {
            get { return readVersion; }
        }
        private static int writeVersion = WRITE_VERSION;
        /// <summary>
        /// Folder level beneath the product folder, so each environment keeps its own settings
        /// file.
        /// </summary>
        private static string environment = DEFAULT_DIR;
        public static string Environment
        {
            get { return environment; }
        }
        public static bool IsDirty
        {
            get { return dirty; }
        }
        #endregion // properties
        #region Constructors
        public IniFile()
        {
        }
        #endregion // constructors
        #region Methods
        /// <summary>
        /// Must run before any other call, and must set environment before Read, because
        /// environment becomes part of the path.
        /// </summary>
        public static void Initialise()
        {
            environment = CommandLine.GetParameter("env");
            if(environment == null)
            {
                environment = DEFAULT_DIR;
            }
            Read();
        }
        private static void Read()
        {
            // The path grows step by step, for example
            // ApplicationData\Company\Product\default\Product.xml. If a missing folder cannot be
            // created, Read shows the error and returns without setting initialised.
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)+ @"\" + Application.CompanyName;
            if(!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch(Exception e)
                {
                    MainForm.Instance.ShowMessageBoxExtra(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            path = path + @"\" + Application.ProductName;
            if(!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch(Exception e)
                {
                    MainForm.Instance.ShowMessageBoxExtra(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            path = path + @"\" + environment;
            if(!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch(Exception e)
                {
                    MainForm.Instance.ShowMessageBoxExtra(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            path = path + @"\" + Application.ProductName + FILE_EXTENSION;
            // A missing file is seeded from the embedded default, so the load below always has a
            // document to read.
            if(!File.Exists(path))
            {
                if(!WriteBasicIniFile())
                {
                    return;
                }
            }
            try
            {
                xmlDocument = new XmlDocument();
                StreamReader reader = new StreamReader(path, encoding);
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // With no resolver, the reader does not fetch external resources such as DTDs
                // while loading.
                xmlReader.XmlResolver = null;
                xmlDocument.Load(xmlReader);
                xmlReader.Close();
                reader.Close();
            }
            catch(Exception exception)
            {
                MainForm.Instance.ShowMessageBoxExtra(exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Set before ReadInt, because ReadString returns the default while this is false,
            // which would always give BAD_VERSION.
            initialised = true;
            readVersion = ReadInt(THIS_FILE, VERSION, BAD_VERSION);
            // Marks the document dirty, so the next Write saves the updated version even if
            // nothing else changed, but only while initialised stays true.
            WriteInt(THIS_FILE, VERSION, writeVersion); 
            // Clearing initialised on a rejected version makes reads return defaults and keeps
            // Write from saving over the file.
            if(readVersion == BAD_VERSION)
            {
            	MainForm.Instance.ShowMessageBoxExtra(SRIniFile_Strings.ErrorBadIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                initialised = false;                
            }
            else if(readVersion > WRITE_VERSION)
            {
                MainForm.Instance.ShowMessageBoxExtra(SRIniFile_Strings.ErrorLaterIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                initialised = false;                
            }
        }
        /// <summary>
        /// Returns true when there is nothing to save. Otherwise it deletes the file and saves the
        /// whole document in its place; on failure it returns false and leaves dirty set, so a
        /// later call tries again.
        /// </summary>
        public static bool Write()
        {
            if(!initialised)
            {
                return true;
            }
            if(!dirty)
            {
                return true;
            }
            if(File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch(Exception e)
                {
                    MainForm.Instance.ShowMessageBoxExtra(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            try
            {
                StreamWriter writer = new StreamWriter(path, false, encoding);
                xmlDocument.Save(writer);
                writer.Close();
            }
            catch(Exception e)
            {
                MainForm.Instance.ShowMessageBoxExtra(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            dirty = false;
            return true;
        }
        /// <summary>
        /// Write a Basic INI File using the default INI File as a template
        /// Caller has already determined that the required INI File does not exist, 
        /// </summary>
        private static bool WriteBasicIniFile()
        {
            // Loads the assembly named by SafeProductName and reads the resource under that name
            // plus ".IniFileModel.DefaultIniFile.xml". The resource is loaded into an XmlDocument
            // and saved to path with the class encoding, so path must already be the final file
            // path.
            string safeProductName = ZalveRo.ResourceModel.Resources.SafeProductName;
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(safeProductName);
                Stream stream = assembly.GetManifestResourceStream(safeProductName + ".IniFileModel.DefaultIniFile.xml");
                XmlDocument defaultXmlDocument = new XmlDocument();
                XmlTextReader defaultXmlReader = new XmlTextReader(stream);
                XmlTextWriter writer = new XmlTextWriter(path, encoding);
                defaultXmlDocument.Load(defaultXmlReader);
                defaultXmlDocument.Save(writer);
                defaultXmlReader.Close();
                writer.Close();
                stream.Close();
            }
            catch(Exception exception)
            {
                MainForm.Instance.ShowMessageBoxExtra(exception.Message, safeProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        public static string ReadString(string section, string entry, string defaultValue)
        {
            if(!initialised)
            {
                return defaultValue;
            }
            if(xmlDocument == null)
            {
                return defaultValue;
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlNode child = documentElement.SelectSingleNode(GetSectionPath(section) + "/" + GetEntryPath(entry));
            if(child != null)
            {
                if(child.InnerText == EMPTY_STRING)
                {
                    return string.Empty;
                }
                return child.InnerText;
            }
            return defaultValue;
        }
        /// <summary>
        /// Checks only that a document exists, not initialised, so values are accepted even after a
        /// rejected version, but Write will not save them. It creates the section and the entry if
        /// they are missing. newValue must not be null, since its Length is read.
        /// </summary>
        public static void WriteString(string section, string entry, string newValue)
        {
            if(xmlDocument == null)
            {
                return;
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlNode sectionNode = documentElement.SelectSingleNode(GetSectionPath(section));
            if(sectionNode == null)
            {
                XmlElement sectionElement = xmlDocument.CreateElement(SECTION);
                XmlAttribute sectionAttribute = xmlDocument.CreateAttribute(NAME);
                sectionAttribute.Value = section;
                sectionElement.Attributes.Append(sectionAttribute);
                sectionNode = documentElement.AppendChild(sectionElement);
            }
            XmlNode entryNode = sectionNode.SelectSingleNode(GetEntryPath(entry));
            if(entryNode == null)
            {
                XmlElement entryElement = xmlDocument.CreateElement(ENTRY);
                XmlAttribute entryAttribute = xmlDocument.CreateAttribute(NAME);
                entryAttribute.Value = entry;
                entryElement.Attributes.Append(entryAttribute);
                entryNode = sectionNode.AppendChild(entryElement);
            }
            if(newValue.Length == 0)
            {
                entryNode.InnerText = EMPTY_STRING;
            }
            else
            {
                entryNode.InnerText = newValue;
            }
            dirty = true;
        }
        /// <summary>
        /// The default is passed in as text, so a missing entry converts back to the same number.
        /// Text such as "12abc", or a value outside the Int32 range, throws inside the conversion
        /// and returns defaultValue.
        /// </summary>
        public static int ReadInt(string section, string entry, int defaultValue)
        {
            try
            {
            	return(Convert.ToInt32(ReadString(section, entry, Convert.ToString(defaultValue))));
			}
			catch(Exception)
			{
            	return(defaultValue);
			}
        }
        public static void WriteInt(string section, string entry, int newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }
        /// <summary>
        /// Same pattern as ReadInt, with the Int64 range.
        /// </summary>
        public static long ReadLong(string section, string entry, long defaultValue)
        {
            try
            {
            	return(Convert.ToInt64(ReadString(section, entry, Convert.ToString(defaultValue))));
			}
			catch(Exception)
			{
            	return(defaultValue);
			}
        }
        public static void WriteLong(string section, string entry, long newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }
        /// <summary>
        /// Only the exact, case-sensitive text "true" gives true. A missing or empty entry gives
        /// defaultValue, and any other text, such as "True" or "yes", gives false.
        /// </summary>
        public static bool ReadBool(string section, string entry, bool defaultValue)
        {
            string text = ReadString(section, entry, string.Empty);
            if(text == string.Empty)
            {
                return defaultValue;
            }
            else if(text == TRUE)
            {
                return true;
            }
            return false;
        }
        public static void WriteBool(string section, string entry, bool newValue)
        {
            if(newValue)
            {
                WriteString(section, entry, TRUE);
            }
            else
            {
                WriteString(section, entry, FALSE);
            }
        }
        /// <summary>
        /// Reading and writing both go through Convert with the current culture, so they agree only
        /// while that culture is unchanged. Text that fails to parse returns defaultValue.
        /// </summary>
        public static double ReadDouble(string section, string entry, double defaultValue)
        {
            try
            {
            	return(Convert.ToDouble(ReadString(section, entry, Convert.ToString(defaultValue))));
			}
			catch(Exception)
			{
            	return(defaultValue);
			}
        }
        public static void WriteDouble(string section, string entry, double newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }
        /// <summary>
        /// Test if a section is present
        /// </summary>
        public static bool TestForSection(string section)
        {
            if(!initialised)
            {
                return false;
            }
            if(xmlDocument == null)
            {
                return false;
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlNode sectionNode = documentElement.SelectSingleNode(GetSectionPath(section));
            if(sectionNode == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Delete a section from the ini file
        /// </summary>
        /// <returns>true if establshed or succesful</returns>
        public static bool DeleteSection(string section)
        {
            if(!initialised)
            {
                return false;
            }
            if(xmlDocument == null)
            {
                return false;
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlNode sectionNode = documentElement.SelectSingleNode(GetSectionPath(section));
            if(sectionNode != null)
            {
                documentElement.RemoveChild(sectionNode);
            }
            return true;
        }
        private static string GetSectionPath(string section)
        {
            return SECTION + @"[@name=""" + section + @"""]";
        }

        private static string GetEntryPath(string entry)
        {
            return ENTRY + @"[@name=""" + entry + @"""]";
        }
        #endregion //methods
    }
}
