using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZalveRo.BribemexModel;
using ZalveRo.IniFileModel;

namespace ZalveRo.Tests
{
    /// <summary>Each job as a user starts it from the main window, against the device stand-in.</summary>
    public class MainFormTests
    {
        [Fact]
        public void SearchWithNoBoardFindsNone()
        {
            using (Window window = new Window())
            {
                Assert.Equal("No board found", window.Run(t => t.searchButton));
                Assert.False(window.Do(() => window.Form.toolStrip.programButton.Responsive));
            }
        }

        [Fact]
        public void SearchFindsAProgrammedBoardWithItsVersionAndSerialNumber()
        {
            using (Board board = Board.Programmed())
            using (Window window = new Window())
            {
                Assert.Equal("Programmed board on " + Board.PORT + ": v" + Board.VERSION + ", serial " + Board.SERIAL,
                             window.Run(t => t.searchButton));
                // The whole text fits the label as the shown window lays it out.
                Label label = window.Do(() => (Label)Helpers.Field(window.Form.statusBar, "label"));
                Assert.InRange(window.Do(() => TextRenderer.MeasureText(label.Text, label.Font).Width), 0, window.Do(() => label.Width));
                Assert.True(window.Do(() => window.Form.toolStrip.eraseButton.Responsive && window.Form.toolStrip.bluetoothButton.Visible));
                Assert.False(window.Do(() => window.Form.toolStrip.programButton.Responsive));
            }
        }

        [Fact]
        public void ProgramWritesTheChosenBinaryFileIntoTheBlankBoardFound()
        {
            byte[] firmware = Helpers.Firmware(10000);
            string binaryPath = Helpers.TempFile(firmware);
            using (Board board = Board.Blank())
            using (Window window = new Window())
            {
                window.Click(t => t.binaryFileButton);
                window.ChooseFile(binaryPath);
                Assert.Equal("Blank board found on " + Board.PORT, window.Run(t => t.searchButton));
                Assert.Equal("Done", window.Run(t => t.programButton));
                Assert.Equal(firmware, board.Flash);
                Assert.Equal(Board.VERSION, Bribemex.GetFirmwareVersion(Board.PORT));
            }
            File.Delete(binaryPath);
        }

        [Fact]
        public void EraseLeavesTheBoardBlankInItsBootLoader()
        {
            using (Board board = Board.Programmed())
            using (Window window = new Window())
            {
                window.Run(t => t.searchButton);
                Assert.Equal("Done", window.Run(t => t.eraseButton));
                Assert.Empty(board.Flash);
                Assert.Equal("Blank board found on " + Board.PORT, window.Run(t => t.searchButton));
            }
        }

        [Fact]
        public void EraseAndProgramErasesSearchesAndPrograms()
        {
            byte[] firmware = Helpers.Firmware(5000);
            string binaryPath = Helpers.TempFile(firmware);
            using (Board board = Board.Programmed())
            using (Window window = new Window())
            {
                window.Do(() => { IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, binaryPath); return 0; });
                window.Run(t => t.searchButton);
                Assert.Equal("Done", window.Run(t => t.eraseProgramButton));
                Assert.Equal(firmware, board.Flash);
                Assert.NotNull(board.Printed("reboot"));
            }
            File.Delete(binaryPath);
        }

        [Fact]
        public void SetClockSendsTheComputersTime()
        {
            using (Board board = Board.Programmed())
            using (Window window = new Window())
            {
                window.Run(t => t.searchButton);
                Assert.Equal("Done", window.Run(t => t.syncTimeButton));
                DateTime sent = DateTime.ParseExact(board.Printed("time set ").Substring(9), "yyyy-MM-dd HH:mm:ss", null);
                Assert.InRange((DateTime.Now - sent).TotalSeconds, 0, 60);
            }
        }

        [Fact]
        public void BluetoothAsksThenSetsTheModeAnswered()
        {
            using (Board board = Board.Programmed())
            using (Window window = new Window())
            {
                window.Run(t => t.searchButton);
                window.Click(t => t.bluetoothButton);
                window.AnswerMessageBox(DialogResult.No);
                window.WaitIdle();
                Assert.Equal("bluetooth off", board.Printed("bluetooth"));

                window.Click(t => t.bluetoothButton);
                window.AnswerMessageBox(DialogResult.Yes);
                window.WaitIdle();
                Assert.Equal("bluetooth on", board.Printed("bluetooth"));

                window.Click(t => t.bluetoothButton);
                window.AnswerMessageBox(DialogResult.Cancel);
                Assert.False(window.Do(() => window.Form.programmerWorker.IsBusy));
                Assert.Equal("bluetooth on", board.Printed("bluetooth"));
            }
        }

        [Fact]
        public void CancelStopsASearch()
        {
            using (Board board = Board.Blank())
            using (Window window = new Window())
            {
                window.Click(t => t.searchButton);
                window.Do(() => { ((Button)Helpers.Field(window.Form.statusBar, "cancelButton")).PerformClick(); return 0; });
                window.WaitIdle();
                Assert.Equal("Cancelled", window.Label);
            }
        }

        [Fact]
        public void AnUnresponsiveButtonIgnoresItsClick()
        {
            using (Window window = new Window())
            {
                window.Click(t => t.programButton);
                Assert.False(window.Do(() => window.Form.programmerWorker.IsBusy));
                Assert.Equal("Ready", window.Label);
            }
        }

        [Fact]
        public void AboutShowsTheProductNameAndVersion()
        {
            using (Window window = new Window())
            {
                window.Click(t => t.aboutButton);
                Assert.Equal("ZalveRo\n\nVersion 210.023.00.02", window.AnswerMessageBox(DialogResult.OK));
            }
        }

        [Fact]
        public void ExitSavesTheSettingsAndCloses()
        {
            using (Window window = new Window())
            {
                string binaryPath = Helpers.TempFile(new byte[1]);
                window.Click(t => t.binaryFileButton);
                window.ChooseFile(binaryPath);
                window.Click(t => t.exitButton);
                Helpers.Wait(() => window.Form.IsDisposed, 10);
                Assert.Contains("<entry name=\"binaryPath\">" + binaryPath + "</entry>", File.ReadAllText(Helpers.SettingsPath()));
                File.Delete(binaryPath);
            }
        }
    }
}
