using Xunit;
using ZalveRo.BribemexModel;
using ZalveRo.IniFileModel;

namespace ZalveRo.Tests
{
    /// <summary>The drivers' error paths, through ProgrammerWorker as the main window starts it.</summary>
    public class DriverTests
    {
        [Fact]
        public void ProgramWithAMissingOrEmptyBinaryFileEndsInBadFile()
        {
            using (Board board = Board.Blank())
            using (Window window = new Window())
            {
                window.Do(() => { IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, "/no/such/Firmware.bin"); return 0; });
                window.Run(t => t.searchButton);
                Assert.Equal("The binary file could not be read", window.Run(t => t.programButton));
                Assert.Empty(board.Flash);
                // An empty file cannot be read into the board either.
                window.Do(() => { IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, Helpers.TempFile(new byte[0])); return 0; });
                window.Run(t => t.searchButton);
                Assert.Equal("The binary file could not be read", window.Run(t => t.programButton));
                Assert.Empty(board.Flash);
            }
        }

        [Fact]
        public void ProgramOrEraseOfABoardNoLongerThereFails()
        {
            using (Window window = new Window())
            {
                using (Board board = Board.Blank())
                {
                    window.Run(t => t.searchButton);
                }
                Assert.Equal("The board's port could not be opened", window.Run(t => t.programButton));
                using (Board board = Board.Programmed())
                {
                    window.Run(t => t.searchButton);
                }
                Assert.Equal("The board did not answer", window.Run(t => t.eraseButton));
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
