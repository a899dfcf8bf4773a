namespace ZalveRo.ResourceModel.Strings
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    // tool tip strings
    [GeneratedCode("netfx-System.Strings", "1.0.0.0"), DebuggerNonUserCode]
    internal static class SRToolTip_Strings
    {
        static public string AboutButtonFooter
        {
            get { return SRToolTip.AboutButtonFooter; }
        }

        static public string AboutButtonHeader
        {
            get { return SRToolTip.AboutButtonHeader; }
        }

        static public string AboutButtonText
        {
            get { return SRToolTip.AboutButtonText; }
        }

        static public string BinaryDownloadButtonFooter
        {
            get { return SRToolTip.BinaryDownloadButtonFooter; }
        }

        static public string BinaryDownloadButtonHeader
        {
            get { return SRToolTip.BinaryDownloadButtonHeader; }
        }

        static public string BinaryDownloadButtonText
        {
            get { return SRToolTip.BinaryDownloadButtonText; }
        }

        static public string BinaryFileButtonFooter
        {
            get { return SRToolTip.BinaryFileButtonFooter; }
        }

        static public string BinaryFileButtonHeader
        {
            get { return SRToolTip.BinaryFileButtonHeader; }
        }

        static public string BinaryFileButtonText
        {
            get { return SRToolTip.BinaryFileButtonText; }
        }

        static public string BluetoothButtonFooter
        {
            get { return SRToolTip.BluetoothButtonFooter; }
        }

        static public string BluetoothButtonHeader
        {
            get { return SRToolTip.BluetoothButtonHeader; }
        }

        static public string BluetoothButtonText
        {
            get { return SRToolTip.BluetoothButtonText; }
        }

        static public string EraseButtonFooter
        {
            get { return SRToolTip.EraseButtonFooter; }
        }

        static public string EraseButtonHeader
        {
            get { return SRToolTip.EraseButtonHeader; }
        }

        static public string EraseButtonText
        {
            get { return SRToolTip.EraseButtonText; }
        }

        static public string EraseProgramButtonFooter
        {
            get { return SRToolTip.EraseProgramButtonFooter; }
        }

        static public string EraseProgramButtonHeader
        {
            get { return SRToolTip.EraseProgramButtonHeader; }
        }

        static public string EraseProgramButtonText
        {
            get { return SRToolTip.EraseProgramButtonText; }
        }

        static public string ExitButtonFooter
        {
            get { return SRToolTip.ExitButtonFooter; }
        }

        static public string ExitButtonHeader
        {
            get { return SRToolTip.ExitButtonHeader; }
        }

        static public string ExitButtonText
        {
            get { return SRToolTip.ExitButtonText; }
        }

        static public string ProgramButtonFooter
        {
            get { return SRToolTip.ProgramButtonFooter; }
        }

        static public string ProgramButtonHeader
        {
            get { return SRToolTip.ProgramButtonHeader; }
        }

        static public string ProgramButtonText
        {
            get { return SRToolTip.ProgramButtonText; }
        }

        static public string SearchButtonFooter
        {
            get { return SRToolTip.SearchButtonFooter; }
        }

        static public string SearchButtonHeader
        {
            get { return SRToolTip.SearchButtonHeader; }
        }

        static public string SearchButtonText
        {
            get { return SRToolTip.SearchButtonText; }
        }

        static public string SetClockButtonFooter
        {
            get { return SRToolTip.SetClockButtonFooter; }
        }

        static public string SetClockButtonHeader
        {
            get { return SRToolTip.SetClockButtonHeader; }
        }

        static public string SetClockButtonText
        {
            get { return SRToolTip.SetClockButtonText; }
        }

    }
}
