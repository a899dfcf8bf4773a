using System;
namespace ZalveRo.VersionModel
{
    /// <summary>
    /// Defines all the information that makes up the version number.
    /// </summary>
    class VersionClass
    {
        /// <summary>Project Number</summary>
        public const string PROJECT_NUMBER  = "210";
        /// <summary>Code Number</summary>
        public const string CODE_NUMBER     = "023";
        /// <summary>Major Number</summary>
        public const string MAJOR_NUMBER    = "00";
        /// <summary>Development Number</summary>
        public const string DEVELOPMENT_NUMBER = "02";
        /// <summary>App version in System.Reflection format</summary>
        public const string ASSEMBLY_VERSION_NUMBER = PROJECT_NUMBER + "."  + CODE_NUMBER  + "." + MAJOR_NUMBER + "." + DEVELOPMENT_NUMBER;
        /// <summary>DWG Number</summary>
        public const string DRAWING_NUMBER  = PROJECT_NUMBER + CODE_NUMBER  + "A";
        /// <summary>Version in an alternative format</summary>
        public const string LONG_VERSION_NUMBER  = CODE_NUMBER  + "." + MAJOR_NUMBER + "." + DEVELOPMENT_NUMBER;
        /// <summary>Version as used throughout the app</summary>
        public const string SHORT_VERSION_NUMBER = CODE_NUMBER  + "." + MAJOR_NUMBER;  

        public static string Version
        {
            get
            {
                return ASSEMBLY_VERSION_NUMBER;
            }
        }
    }
}
