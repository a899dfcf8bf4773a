namespace ZalveRo.ResourceModel.Strings
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    // ini file strings
    [GeneratedCode("netfx-System.Strings", "1.0.0.0"), DebuggerNonUserCode]
    internal static class SRIniFile_Strings
    {
        static public string ErrorBadIniVersion
        {
            get { return SRIniFile.ErrorBadIniVersion; }
        }

        static public string ErrorLaterIniVersion
        {
            get { return SRIniFile.ErrorLaterIniVersion; }
        }

    }
}
