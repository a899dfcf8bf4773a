using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalveRo.IniFileModel;
using ZalveRo.ResourceModel.Strings;
using ZalveRo.StatusBarModel;
using ZalveRo.ToolStripExtraModel;
using ZalveRo.ToolTipModel;

namespace ZalveRo.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void StartWithEnvKeepsTheSettingsMadeFromTheTemplateInThatEnvironmentsFolder()
        {
            string home = Path.Combine(Path.GetTempPath(), "ZalveRo.Start." + Guid.NewGuid().ToString("N"));
            string path = Helpers.SettingsPath(home, "bench");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath + "\" -env=bench");
            info.UseShellExecute = false;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            using (Process process = Process.Start(info))
            {
                try
                {
                    Helpers.Wait(() => File.Exists(path) && File.ReadAllText(path).Contains("<entry name=\"version\">1</entry>"), 30);
                }
                finally
                {
                    process.Kill();
                }
            }
            Assert.False(File.Exists(Helpers.SettingsPath(home, "default")));
        }

        [Fact]
        public void SettingsAreWrittenAndReadBackByType()
        {
            File.Delete(Helpers.SettingsPath());
            IniFile.Initialise();
            Assert.Equal(IniFile.WRITE_VERSION, IniFile.ReadVersion);
            IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, "/boards/Firmware.bin");
            IniFile.WriteString(IniFile.OPTIONS, IniFile.READ_CONFIG_PATH, "");
            IniFile.WriteBool(IniFile.OPTIONS, IniFile.DEBUG, true);
            IniFile.WriteString(IniFile.MAIN_FORM, IniFile.WINDOW_POSITION, "left");
            Assert.True(IniFile.Write());

            IniFile.Initialise();
            Assert.Equal("/boards/Firmware.bin", IniFile.ReadString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, null));
            Assert.Equal("", IniFile.ReadString(IniFile.OPTIONS, IniFile.READ_CONFIG_PATH, null));
            Assert.True(IniFile.ReadBool(IniFile.OPTIONS, IniFile.DEBUG, false));
            Assert.Equal(7, IniFile.ReadInt(IniFile.MAIN_FORM, IniFile.WINDOW_POSITION, 7));
            Assert.Equal("none", IniFile.ReadString(IniFile.STARTUP, IniFile.LANGUAGE, "none"));
        }

        [Theory]
        [InlineData("<section name=\"thisFile\" />", "ErrorBadIniVersion")]
        [InlineData("<section name=\"thisFile\"><entry name=\"version\">2</entry></section>", "ErrorLaterIniVersion")]
        public void ASettingsFileWithNoOrALaterVersionIsRefused(string thisFile, string message)
        {
            using (Window window = new Window("<iniFile>" + thisFile + "<section name=\"mainForm\"><entry name=\"binaryPath\">/refused.bin</entry></section></iniFile>"))
            {
                Assert.Equal(typeof(SRIniFile_Strings).GetProperty(message).GetValue(null), window.AnswerMessageBox(DialogResult.OK));
                Assert.Equal("none", window.Do(() => IniFile.ReadString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, "none")));
            }
        }

        [Fact]
        public void TheProgressBarShowsItsValueAsAPercentageOfItsRange()
        {
            ProgressBarExtra progressBar = Helpers.Ui(() => new ProgressBarExtra());
            progressBar.Minimum = 100;
            progressBar.Maximum = 300;
            progressBar.Value = 150;
            Assert.Equal("", progressBar.Text);
            progressBar.NumberMode = ProgressBarExtra.ENumberMode.ENM_PERCENTAGE;
            Assert.Equal("25%", progressBar.Text);
        }

        [Fact]
        public void EachToolbarButtonHasAHeaderTextAndFooterFromTheToolTipStrings()
        {
            ToolStripExtra toolStrip = Helpers.Ui(() => new ToolStripExtra());
            Hashtable items = (Hashtable)Helpers.Field(Helpers.Field(toolStrip, "toolTip"), "hashtable");
            Assert.Equal(10, items.Count);
            Assert.All(items.Values.Cast<ToolTipExtraItem>(), item => Assert.All(new[] { item.header, item.text, item.footer }, Assert.NotEmpty));
            Assert.Equal(SRToolTip_Strings.SearchButtonText, ((ToolTipExtraItem)items[toolStrip.searchButton]).text);
            // A second SetToolTip for the same button updates its tooltip.
            ToolTipExtraItem update = new ToolTipExtraItem("Header", "Text", "Footer");
            Helpers.Ui(() => { ((ToolTipExtra)Helpers.Field(toolStrip, "toolTip")).SetToolTip(toolStrip.searchButton, update); return 0; });
            Assert.Same(update, items[toolStrip.searchButton]);
        }
    }
}
