using Xunit;
using ZalveRo.BribemexModel;
using ZalveRo.IniFileModel;

namespace ZalveRo.Tests
{
    /// <summary>The drivers' error paths, through ProgrammerWorker as the main window starts it.</summary>
    public class DriverTests
    {
        [Fact]
        public void ProgramWithAMissingBinaryFileEndsInBadFile()
        {
            using (Board board = Board.Blank())
            using (Window window = new Window())
            {
                window.Do(() => { IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, "/no/such/Firmware.bin"); return 0; });
                window.Run(t => t.searchButton);
                Assert.Equal("The binary file could not be read", window.Run(t => t.programButton));
                Assert.Empty(board.Flash);
            }
        }

        [Fact]
        public void ProgramOfAPortNoLongerThereEndsInBadPort()
        {
            using (Window window = new Window())
            {
                using (Board board = Board.Blank())
                {
                    window.Run(t => t.searchButton);
                }
                Assert.Equal("The board's port could not be opened", window.Run(t => t.programButton));
            }
        }

        [Fact]
        public void TheFirmwareApiGivesNullOrFalseWhereNoBoardAnswers()
        {
            using (Board board = Board.Blank())
            {
                Assert.Null(Bribemex.GetFirmwareVersion(Board.PORT));
                Assert.False(Bribemex.SyncTime(Board.PORT));
            }
            Assert.Null(Bribemex.GetSerialNumber(Board.PORT));
            using (Board board = Board.Programmed())
            {
                Assert.False(Bribemex.UpdateBluetoothMode(Board.PORT, Bribemex.EBluetoothMode.EBM_UNKNOWN));
            }
        }
    }
}
