/*
 * Runs the programmer's window. Each tool-strip button builds a StartParameter and hands it to
 * Start, which disables the buttons, shows the busy status items and runs programmerWorker in the
 * background. Progress reports move the bar and, during a search, record the board found in board.
 * ProgrammerCompleted shows the result text and re-enables the buttons that suit that board. Every
 * later job takes its port and device type from board, so a search has to come first. The
 * erase-and-program button chains reboot, search and program jobs through ProgrammerCompleted.
 */
using System;
using System.Windows.Forms;
using ZalveRo.BribemexModel;
using ZalveRo.IniFileModel;
using ZalveRo.ProgrammerWorkerModel;
using ZalveRo.StatusBarModel;
using ZalveRo.VersionModel;

namespace ZalveRo
{
    /// <summary>The main window: the tool strip starts every job, the status
    ///          bar shows its progress and result.</summary>
    public class MainForm : System.Windows.Forms.Form
    {
        #region -------- MEMBER DECLARATIONS --------
        /// <summary>
        /// Both status items appear together while a job runs, and are hidden together when it ends
        /// and when the form loads.
        /// </summary>
        private const StatusBarExtra.EStatusDisplayItem BUSY_ITEMS = StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR
                                                                   | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON;

        // ... indexed by ProgrammerWorker.EOperatingModeType
        private static readonly string[] operationTexts = { "Ready", "Searching for a board...", "Erasing the board...",
                                                            "Programming the board...", "Setting the board's clock...",
                                                            "Updating the board's Bluetooth..." };

        // ... indexed by ProgrammerWorker.EResultCodeType
        private static readonly string[] resultTexts = { "Done", "Cancelled", "The board's port could not be opened",
                                                         "An applet could not be loaded", "An applet could not be written to the board",
                                                         "The applet's mailbox could not be written", "An applet could not be started",
                                                         "An applet did not complete", "The binary file could not be read",
                                                         "The board did not answer" };

        /// <summary>
        /// Set by the constructor, so Instance returns the most recently created form.
        /// </summary>
        private static MainForm instance;
        private System.ComponentModel.IContainer components = null;
        public ZalveRo.ToolStripExtraModel.ToolStripExtra toolStrip;
        public ZalveRo.StatusBarModel.StatusBarExtra statusBar;
        public ZalveRo.ProgrammerWorkerModel.ProgrammerWorker programmerWorker;

        /// <summary>
        /// Filled only by progress reports in search mode. It is cleared when a search starts and
        /// after an erase or a program completes.
        /// </summary>
        private ProgrammerWorker.ProgressParameter board = null;     // ... what the last search found
        /// <summary>
        /// Set only by the erase-and-program button, and cleared whenever the chain ends, whatever
        /// the reason.
        /// </summary>
        private bool eraseAndProgram = false;
        #endregion -------- MEMBER DECLARATIONS --------

        #region -------- CONSTRUCTOR/DESTRUCTOR --------
        public MainForm()
        {
            instance = this;
            InitializeComponent();
        }
        #endregion -------- CONSTRUCTOR/DESTRUCTOR --------

        #region -------- PROPERTIES --------
        public static MainForm Instance
        {
            get { return instance; }
        }

        /// <summary>The firmware file beside the program, used until another is chosen.</summary>
        public static string DefaultBinaryPath
        {
            get { return System.IO.Path.Combine(Application.StartupPath, "Firmware.bin"); }
        }
        #endregion -------- PROPERTIES --------

        #region -------- METHODS --------
        /// <summary>
        /// Passes this form as owner, so the box is modal to it and shown in front of it.
        /// </summary>
        public DialogResult ShowMessageBoxExtra(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(this, text, caption, buttons, icon);
        }

        /// <summary>
        /// Reports from other jobs only move the progress bar. During a search each report replaces
        /// board, so the last one received wins.
        /// </summary>
        public void ProgrammerProgressChanged(int progressPercentage, ProgrammerWorker.ProgressParameter progressParameter)
        {
            statusBar.ProgressValue = progressPercentage;

            if (progressParameter.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_SEARCH)
            {
                board = progressParameter;
            }
        }

        /// <summary>
        /// The order matters here. board is cleared before ResultText and SetResponsive read it, so
        /// after an erase or a program the buttons that need a board stay disabled.
        /// </summary>
        public void ProgrammerCompleted(ProgrammerWorker.CompletedParameter completed)
        {
            statusBar.HideStatusItems(BUSY_ITEMS);

            // After these the board is no longer what the search found.
            if (completed.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_REBOOT
                || completed.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_PROGRAM)
            {
                board = null;
            }

            statusBar.LabelText = ResultText(completed);

            // Erase and program: erase, then search, then program the blank board found.
            if (eraseAndProgram && completed.cancelled == false && completed.result == ProgrammerWorker.EResultCodeType.ERC_OK)
            {
                // Trace of erase and program: the erase succeeds, board is cleared and a search
                // starts. When that search finds a blank board, the program job starts. When the
                // program job completes, neither branch matches and the chain ends below. A search
                // that finds no board, or a programmed one, also ends the chain.
                if (completed.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_REBOOT)
                {
                    Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SEARCH));
                    return;
                }

                if (completed.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_SEARCH
                    && board != null && board.deviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK)
                {
                    Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_PROGRAM));
                    return;
                }
            }

            // Reached on failure, on cancellation and at the end of a chain. The buttons are then
            // set from board as it now stands.
            eraseAndProgram = false;
            SetResponsive(true);
        }

        /// <summary>
        /// A search starts with no board, so that its own progress reports decide which board was
        /// found. Every other job targets the port and device type that the last search recorded.
        /// </summary>
        private void Start(ProgrammerWorker.StartParameter startParameter)
        {
            if (startParameter.OperatingMode == ProgrammerWorker.EOperatingModeType.EOM_SEARCH)
            {
                board = null;
            }
            else if (board != null)
            {
                startParameter.PortName = board.portName;
                startParameter.DeviceType = board.deviceType;
            }

            // The buttons are disabled before the worker starts, so no second job can be launched
            // from them while this one runs.
            SetResponsive(false);
            statusBar.ProgressValue = 0;
            statusBar.ShowStatusItems(BUSY_ITEMS);
            // operationTexts is indexed by the mode's integer value, so its order has to follow
            // EOperatingModeType.
            statusBar.LabelText = operationTexts[(int)startParameter.OperatingMode];
            programmerWorker.RunWorkerAsync(startParameter);
        }

        /// <summary>
        /// Cancellation wins over any result code. resultTexts is indexed by EResultCodeType the
        /// way operationTexts is by mode. Only a successful search describes the board.
        /// </summary>
        private string ResultText(ProgrammerWorker.CompletedParameter completed)
        {
            if (completed.cancelled)
            {
                return resultTexts[(int)ProgrammerWorker.EResultCodeType.ERC_CANCELLED];
            }

            if (completed.result != ProgrammerWorker.EResultCodeType.ERC_OK
                || completed.OperatingMode != ProgrammerWorker.EOperatingModeType.EOM_SEARCH)
            {
                return resultTexts[(int)completed.result];
            }

            // A search can succeed without any progress report naming a board.
            if (board == null)
            {
                return "No board found";
            }

            if (board.deviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK)
            {
                return "Blank board found on " + board.portName;
            }

            return "Programmed board on " + board.portName + ": v" + board.firmwareVersion + ", serial " + board.serialNumber;
        }

        /// <summary>Idle: what the board found allows. Busy: nothing but Exit.</summary>
        private void SetResponsive(bool idle)
        {
            // Both flags are false while busy, so then only Exit stays enabled. When idle, program
            // needs a blank board and the other board jobs need a programmed one.
            bool blank = idle && board != null && board.deviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK;
            bool programmed = idle && board != null && board.deviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED;

            toolStrip.searchButton.Responsive = idle;
            toolStrip.binaryFileButton.Responsive = idle;
            toolStrip.aboutButton.Responsive = idle;
            toolStrip.exitButton.Responsive = true;
            toolStrip.programButton.Responsive = blank;
            toolStrip.eraseButton.Responsive = programmed;
            toolStrip.eraseProgramButton.Responsive = programmed;
            toolStrip.syncTimeButton.Responsive = programmed;
            toolStrip.bluetoothButton.Responsive = programmed;

            // The Bluetooth button is only ever shown here and never hidden, so it stays visible
            // once a programmed board has been found.
            if (programmed)
            {
                toolStrip.bluetoothButton.Visible = true;
            }
        }
        #endregion -------- METHODS --------

        #region -------- EVENT HANDLERS --------
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The settings are initialised before any button can read the binary path from them.
            IniFile.Initialise();
            statusBar.HideStatusItems(BUSY_ITEMS);
            SetResponsive(true);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saves the settings, including a binary path chosen in this session.
            IniFile.Write();
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SEARCH));
        }

        private void programButton_Click(object sender, EventArgs e)
        {
            Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_PROGRAM));
        }

        private void eraseButton_Click(object sender, EventArgs e)
        {
            Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT));
        }

        private void eraseProgramButton_Click(object sender, EventArgs e)
        {
            eraseAndProgram = true;
            Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT));
        }

        private void syncTimeButton_Click(object sender, EventArgs e)
        {
            Start(new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SET_TIME));
        }

        private void bluetoothButton_Click(object sender, EventArgs e)
        {
            // Yes turns Bluetooth on and No turns it off, while Cancel starts no job.
            DialogResult answer = ShowMessageBoxExtra("Turn the board's Bluetooth on?\n\nYes turns it on, No turns it off.",
                                                      Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel)
            {
                return;
            }

            ProgrammerWorker.StartParameter startParameter = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_UPDATE_BLUETOOTH);
            startParameter.BluetoothMode = (answer == DialogResult.Yes) ? Bribemex.EBluetoothMode.EBM_ON : Bribemex.EBluetoothMode.EBM_OFF;
            Start(startParameter);
        }

        private void binaryFileButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Binary file";
                dialog.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                // Opens at the stored path, with DefaultBinaryPath passed as the fallback. The
                // choice is stored only when the dialog is confirmed.
                dialog.FileName = IniFile.ReadString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, DefaultBinaryPath);

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    IniFile.WriteString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, dialog.FileName);
                }
            }
        }

        private void aboutButton_Click(object sender, EventArgs e)
        {
            ShowMessageBoxExtra(Application.ProductName + "\n\nVersion " + VersionClass.Version,
                                "About " + Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void exitButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void statusBar_CancelClick(object sender, EventArgs e)
        {
            // Only requests cancellation. The buttons come back when ProgrammerCompleted runs for
            // the stopped job.
            programmerWorker.CancelAsync();
        }
        #endregion -------- EVENT HANDLERS --------

        #region -------- RAW FORM STUFF --------
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the tool strip, status bar and worker, and wires every button and the cancel
        /// click to the handlers above. It also hooks Load and FormClosed.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new ZalveRo.ToolStripExtraModel.ToolStripExtra();
            this.statusBar = new ZalveRo.StatusBarModel.StatusBarExtra();
            this.programmerWorker = new ZalveRo.ProgrammerWorkerModel.ProgrammerWorker();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(710, 40);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            this.toolStrip.programButton.Click += new System.EventHandler(this.programButton_Click);
            this.toolStrip.eraseButton.Click += new System.EventHandler(this.eraseButton_Click);
            this.toolStrip.eraseProgramButton.Click += new System.EventHandler(this.eraseProgramButton_Click);
            this.toolStrip.syncTimeButton.Click += new System.EventHandler(this.syncTimeButton_Click);
            this.toolStrip.bluetoothButton.Click += new System.EventHandler(this.bluetoothButton_Click);
            this.toolStrip.binaryFileButton.Click += new System.EventHandler(this.binaryFileButton_Click);
            this.toolStrip.aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
            this.toolStrip.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // statusBar
            // 
            this.statusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar.Location = new System.Drawing.Point(0, 40);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(710, 29);
            this.statusBar.TabIndex = 1;
            this.statusBar.CancelClick += new System.EventHandler(this.statusBar_CancelClick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(710, 69);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.toolStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "ZalveRo";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);

        }
        #endregion -------- RAW FORM STUFF --------
    }
}
