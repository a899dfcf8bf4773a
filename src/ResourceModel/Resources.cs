/*
 * Loads images, cursors, icons and raw bytes embedded in the application assembly. Each getter
 * builds the manifest resource name from SafeProductName, a dot and the given path, then asks the
 * lazily loaded Instance assembly for that stream. ImageFolder and IconFolder supply path
 * prefixes, so the path "ResourceModel.Images.Logo.png" in an assembly named Sample_App resolves
 * to "Sample_App.ResourceModel.Images.Logo.png". Each getter catches every exception and returns
 * null when the resource is missing or cannot be decoded.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ZalveRo.ResourceModel
{
    /// <summary>Simplify programmatic access to embedded resources</summary>
    class Resources
    {
        // ............................................................... Fields .

        static Assembly instance;

        // ............................................................... Methods .

        /// <summary>Default constructor</summary>
        public Resources()
        {
            // nothing to do (added here to avoid lint errors)
        }

        // ............................................................... Properties .

        /// <summary>Executing assembly</summary>
        static Assembly Instance
        {
            // Assembly.Load uses SafeProductName as the assembly name, so the assembly must be
            // named after the product, with spaces and hyphens turned into underscores.
            get
            {
                try
                {
                    // Cached after the first successful load. On failure, instance stays null, so
                    // every later access retries and shows the message box again.
                    if (instance == null)
                    {
                        instance = Assembly.Load(SafeProductName);
                    }
                }

                catch
                {
                    MessageBox.Show(String.Format("Unable to load Assembly [{0}]\n\nMake sure member [SafeProductName] matches current namespace", SafeProductName),
                                                               "Development Error",
                                                               MessageBoxButtons.OK,
                                                               MessageBoxIcon.Error);
                }

                // Can be null. The getters then throw on GetManifestResourceStream, and their
                // catch blocks turn that into a null result.
                return instance;
            }
        }

        /// <summary>Safe product name appropriate for all .NET identifiers</summary>
        public static string SafeProductName
        {
            // Example: "My App-2" becomes "My_App_2".
            get { return Application.ProductName.Replace(' ', '_').Replace('-', '_'); }
        }

        /// <summary>Embedded image folder</summary>
        public static String ImageFolder
        {
            get { return "ResourceModel.Images."; }
        }

        /// <summary>Embedded icon folder</summary>
        public static String IconFolder
        {
            get { return "ResourceModel.Icons."; }
        }

        /// <summary>Load any embedded meta-data not attached to a specific class</summary>
        public static void Initialise() { }

        //................................................................ Methods .

        /// <summary>Get an embedded bitmap</summary>
        public static Bitmap GetBitmap(String path)
        {
            Stream stream;
            Bitmap result = null;

            if (path == null)
            { return null; }

            try
            {
                // GetManifestResourceStream returns null for an unknown name, which leaves result
                // null.
                stream = Instance.GetManifestResourceStream(SafeProductName + "." + path);

                if (stream != null)
                {
                    // The stream is not disposed; GDI+ needs the source stream to stay open for as
                    // long as an image made by Image.FromStream is in use.
                    result = (Bitmap)Image.FromStream(stream);
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>Get an embedded cursor</summary>
        public static Cursor GetCursor(String path)
        {
            Stream stream;
            Cursor result = null;

            if (path == null)
            { return null; }

            try
            {
                stream = Instance.GetManifestResourceStream(SafeProductName + "." + path);

                if (stream != null)
                {
                    result = new Cursor(stream);
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>Get an embedded icon</summary>
        public static Icon GetIcon(String path)
        {
            Stream stream;
            Icon result = null;

            if (path == null)
            { return null; }

            try
            {
                stream = Instance.GetManifestResourceStream(SafeProductName + "." + path);

                if (stream != null)
                {
                    result = new Icon(stream);
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>Get an embedded resource as a raw array of bytes</summary>
        public static byte[] GetResourceAsBytes(String path)
        {
            try
            {
                // path is not checked for null here. A null path gives the name "<product>.",
                // which matches no resource, and the resulting null stream makes stream.Length
                // throw, which is caught below.
                using (Stream stream = Instance.GetManifestResourceStream(SafeProductName + "." + path))
                {
                    // The whole resource is read into one array sized from the stream's Length.
                    int length = (int)stream.Length;
                    byte[] result = new byte[length];
                    stream.Read(result, 0, length);
                    return result;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
