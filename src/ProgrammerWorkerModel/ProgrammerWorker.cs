/*
 * Runs device operations on a BackgroundWorker thread: searching for an attached device,
 * rebooting, programming firmware through device applets, setting the clock and changing the
 * Bluetooth mode. A caller passes a StartParameter to RunWorkerAsync. OnDoWork dispatches on its
 * operating mode, creates the shared device field for the length of that call and records the
 * outcome in the shared completed field. Each operation sends ProgressParameter objects through
 * ReportProgress. OnProgressChanged stamps them with the current mode and forwards them to
 * MainForm, and OnRunWorkerCompleted hands the completed record to MainForm. Programming runs
 * three stages in order (low-level init, firmware upload, reset-and-go), each made of load applet,
 * write applet, write mailbox, Go and poll until completed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalveRo.BribemexModel;

namespace ZalveRo.ProgrammerWorkerModel
{
    /// <summary>
    /// Cancellation and progress are switched on in the constructor, but CancellationPending is
    /// checked only in the search loops and once at the end of OnDoWork, so the other operations
    /// run to completion once started.
    /// </summary>
    public class ProgrammerWorker : System.ComponentModel.BackgroundWorker
    {
        #region Declarations ..................................................

        /// <summary>
        /// Created fresh in OnDoWork before the dispatch, then disposed and set to null in its
        /// finally block, so it is non-null only while an operation runs. OperationProgramDevice
        /// uses it directly and passes it to the stage methods.
        /// </summary>
        private AtmelModel.Atmel device;
        /// <summary>
        /// Replaced at the start of every OnDoWork run and read later by OnProgressChanged and
        /// OnRunWorkerCompleted, so those handlers always see the record of the latest run.
        /// </summary>
        private CompletedParameter completed;

        #region Enumerations ..................................................

        /// <summary>
        /// EOM_MIN and EOM_MAX alias the first and last values so callers can bound range checks.
        /// EOM_IDLE has no case in OnDoWork, so a run started with it does nothing and completes
        /// with ERC_OK.
        /// </summary>
        public enum EOperatingModeType
        {
            EOM_MIN,
            EOM_IDLE = EOM_MIN,
            EOM_SEARCH,
            EOM_REBOOT,
            EOM_PROGRAM,
            EOM_SET_TIME,
            EOM_UPDATE_BLUETOOTH,

            EOM_MAX = EOM_UPDATE_BLUETOOTH,
        };

        /// <summary>
        /// ERC_OK is the zero value, which is the default for an enum field, so a
        /// CompletedParameter whose result is never assigned reads as success.
        /// </summary>
        public enum EResultCodeType
        {
            ERC_MIN,
            ERC_OK = ERC_MIN,
            ERC_CANCELLED,
            ERC_BAD_PORT,
            ERC_LOAD_APPLET_FAIL,
            ERC_WRITE_APPLET_FAIL,
            ERC_WRITE_MAILBOX_FAIL,
            ERC_GO_FAIL,
            ERC_COMPLETED_FAIL,
            ERC_BAD_FILE,
            ERC_FAILED,

            ERC_MAX = ERC_FAILED
        };

        #endregion ............................................. Enumerations
        #region Parameters ....................................................

        /// <summary>
        /// Argument for RunWorkerAsync; OnDoWork does nothing unless e.Argument is this type.
        /// PortName, DeviceType and BluetoothMode are read only by the modes that pass them on.
        /// </summary>
        public class StartParameter
        {
            #region Fields ............................

            private EOperatingModeType operatingMode;
            private string portName = String.Empty;
            private ProgressParameter.EDeviceType deviceType;
            private Bribemex.EBluetoothMode bluetoothMode = Bribemex.EBluetoothMode.EBM_UNKNOWN;

            #endregion ......................... Fields
            #region Properties ........................

            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }

            public string PortName
            {
                get { return portName; }
                set { portName = value; }
            }

            public ProgressParameter.EDeviceType DeviceType
            {
                get { return deviceType; }
                set { deviceType = value; }
            }

            public Bribemex.EBluetoothMode BluetoothMode
            {
                get { return bluetoothMode; }
                set { bluetoothMode = value; }
            }

            #endregion .................... Properties
            #region Constructors ......................

            public StartParameter() { }

            public StartParameter(EOperatingModeType operatingModeIn)
            {
                operatingMode = operatingModeIn;
            }


            #endregion ................... Constructors
        }

        /// <summary>
        /// Payload of every ReportProgress call. Operations fill only the fields that apply to them
        /// and leave the rest null or default; OperatingMode is set by OnProgressChanged, not by
        /// the operations.
        /// </summary>
        public class ProgressParameter
        {
            private EOperatingModeType operatingMode;
            public string portName;
            public EDeviceType deviceType;
            public string firmwareVersion;
            public string serialNumber;
            public Bribemex.EBluetoothMode bluetoothStatus = Bribemex.EBluetoothMode.EBM_UNKNOWN;

            #region Types .......................

            /// <summary>
            /// ED_BLANK is used for ports found by the boot scan and for reboot, time and Bluetooth
            /// progress. ED_PROGRAMMED is used for ports taken from the Bribemex COM port list.
            /// </summary>
            public enum EDeviceType { ED_MIN, ED_BLANK = ED_MIN, ED_PROGRAMMED, ED_MAX = ED_PROGRAMMED };

            #endregion ................... Types
            #region Properties ........................
            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }
            #endregion .................... Properties
        }

        /// <summary>
        /// Final outcome handed to MainForm.ProgrammerCompleted. cancelled is set whenever
        /// cancellation was pending at the end of the run, whatever the result.
        /// </summary>
        public class CompletedParameter
        {
            private EOperatingModeType operatingMode;
            public bool cancelled;
            public EResultCodeType result;

            #region Properties ........................

            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }

            #endregion .................... Properties
        }
        #endregion ............................................. Parameters

        #endregion ........................................... Declarations

        /// <summary>
        /// Both flags must be true, or BackgroundWorker throws InvalidOperationException from
        /// CancelAsync and ReportProgress.
        /// </summary>
        public ProgrammerWorker()
        {
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        /// <summary>
        /// Runs on the worker thread; the operation's return code ends up in completed rather than
        /// in e.Result.
        /// </summary>
        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            EResultCodeType result = EResultCodeType.ERC_OK;
            // Created before the argument check so OnRunWorkerCompleted always has a record. If
            // the argument is not a StartParameter, the record keeps its defaults: mode EOM_IDLE
            // and result ERC_OK.
            completed = new CompletedParameter();

            // Raises the DoWork event for any attached handlers before the built-in dispatch
            // below.
            base.OnDoWork(e);

            StartParameter startParams = e.Argument as StartParameter;
            if (startParams == null)
            {
                return;
            }

            // Set before the operation starts so that progress reports raised during it carry the
            // right mode.
            completed.OperatingMode = startParams.OperatingMode;

            try
            {
                // A new device object for each run; the finally block disposes it whether the
                // operation returns or throws.
                device = new AtmelModel.Atmel();

                // Modes without a case leave result at ERC_OK.
                switch (startParams.OperatingMode)
                {
                    case EOperatingModeType.EOM_SEARCH:
                        result = OperationDeviceSearch();
                        break;

                    case EOperatingModeType.EOM_REBOOT:
                        result = OperationRebootDevice(startParams.PortName);
                        break;

                    case EOperatingModeType.EOM_PROGRAM:
                        result = OperationProgramDevice(startParams.PortName, startParams.DeviceType);
                        break;

                    case EOperatingModeType.EOM_SET_TIME:
                        result = OperationSyncTime(startParams.PortName);
                        break;

                    case EOperatingModeType.EOM_UPDATE_BLUETOOTH:
                        result = OperationUpdateBluetooth(startParams.PortName, startParams.BluetoothMode);
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from an operation becomes ERC_FAILED, and the exception itself is
                // discarded.
                result = EResultCodeType.ERC_FAILED;
            }
            finally
            {
                if (device != null)
                {
                    device.Dispose();
                    device = null;
                }
            }

            completed.result = result;

            // Checked after the operation, so a cancel request that arrives late still marks the
            // run cancelled, even when result is ERC_OK. Setting e.Cancel makes
            // RunWorkerCompletedEventArgs.Cancelled true.
            if (CancellationPending == true)
            {
                e.Cancel = true;
                completed.cancelled = true;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured by RunWorkerAsync,
        /// normally the UI thread that started the worker.
        /// </summary>
        protected override void OnProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);
            // Every ReportProgress call in this class passes a ProgressParameter; its mode is
            // overwritten here from the current run's record.
            ProgressParameter progressParams = e.UserState as ProgressParameter;
            progressParams.OperatingMode = completed.OperatingMode;
            MainForm.Instance.ProgrammerProgressChanged(e.ProgressPercentage, progressParams);
        }

        protected override void OnRunWorkerCompleted(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            // The same completed object the worker filled in is passed on, including its cancelled
            // flag.
            MainForm.Instance.ProgrammerCompleted(completed);
        }

        /// <summary>
        /// Reports at most one device. It takes the first boot-scan port if there is one, otherwise
        /// the first Bribemex COM port, whose firmware version and serial number are queried.
        /// Returns ERC_CANCELLED if a cancel is seen before a report.
        /// </summary>
        private EResultCodeType OperationDeviceSearch()
        {
            List<string> bootDevices = new List<string>();
            List<string> apiDevices = new List<string>();
            string firmwareVersion = null;
            string serialNumber = null;
            Bribemex.EBluetoothMode bluetoothMode = Bribemex.EBluetoothMode.EBM_UNKNOWN;

            // We cannot perform both a boot device and an API device search
            // concurrently as both use 'PortDiscovery' to find serial ports.
            // The 'PortDiscovery' class is not thread safe and endeavouring to
            // use it from two threads at the same time causes a 'race' condition.
            // When we search for a boot device we look for all USB devices with
            // the correct VID and PID. These are CDC serial ports. If we find one
            // or more devices we stop the search. When no boot devices are found
            // we search for API devices.

            bootDevices = AtmelModel.Atmel.Boot_Scan(AtmelModel.Atmel.EPortType.EPT_CDC);
            // Remove all but one device.
            if (bootDevices.Count > 1)
            {
                // Keeps only the first port, so at most one boot device is reported per search.
                bootDevices.RemoveRange(1, bootDevices.Count - 1);
            }

            if (bootDevices.Count == 0)
            {
                // Queried only when the boot scan found nothing; the list is trimmed to its first
                // entry in the same way as the boot list.
                apiDevices = Bribemex.ComPortNames;
                // Remove all but one device.
                if (apiDevices.Count > 1)
                {
                    apiDevices.RemoveRange(1, apiDevices.Count - 1);
                }
            }

            // After trimming, count is 0 or 1. When it is 0, neither loop runs, so the divisions
            // below never divide by zero, and the search returns ERC_OK with no progress report.
            int count = bootDevices.Count + apiDevices.Count;

            for (int i = 0; i < bootDevices.Count; i++)
            {
                if (CancellationPending)
                {
                    return EResultCodeType.ERC_CANCELLED;
                }

                // With count 1 this gives (100 * 1) / 1 = 100, so the single report also marks
                // completion.
                int progressPercentage = (100 * (i + 1)) / count;

                ProgressParameter progressParams = new ProgressParameter();
                progressParams.portName = bootDevices[i];
                progressParams.firmwareVersion = firmwareVersion;
                progressParams.deviceType = ProgressParameter.EDeviceType.ED_BLANK;

                ReportProgress(progressPercentage, progressParams);

                // Pauses one second after each boot report; a cancel request made during the pause
                // is seen only on the next iteration.
                Thread.Sleep(1000);
            }

            for (int i = 0; i < apiDevices.Count; i++)
            {
                if (CancellationPending)
                {
                    return EResultCodeType.ERC_CANCELLED;
                }

                // Index 0 is the only entry after trimming, so it is the same port as
                // apiDevices[i].
                firmwareVersion = Bribemex.GetFirmwareVersion(apiDevices[0]);
                serialNumber = Bribemex.GetSerialNumber(apiDevices[0]);

                // The boot list is empty whenever this loop runs, so this is again (100 * 1) / 1 =
                // 100.
                int progressPercentage = (100 * (bootDevices.Count + i + 1)) / count;

                ProgressParameter progressParams = new ProgressParameter();
                progressParams.portName = apiDevices[i];
                progressParams.firmwareVersion = firmwareVersion;
                progressParams.serialNumber = serialNumber;
                // bluetoothMode is not read from the device in this method, so it is reported as
                // EBM_UNKNOWN.
                progressParams.bluetoothStatus = bluetoothMode;
                progressParams.deviceType = ProgressParameter.EDeviceType.ED_PROGRAMMED;
                ReportProgress(progressPercentage, progressParams);
            }

            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Calls Bribemex.Reboot and, only on success, reports ten timed steps over about five
        /// seconds. The result is ERC_OK or ERC_FAILED, depending only on the reboot call.
        /// </summary>
        private EResultCodeType OperationRebootDevice(string portName)
        {
            bool success;

            success = Bribemex.Reboot(portName);

            if (success == true)
            {
                // Mimic indeterminate progress.
                for (int milliseconds = 0; milliseconds < 5000; milliseconds += 500)
                {
                    // milliseconds runs 0, 500, … 4500, giving 0, 10, … 90 percent. The value
                    // stays below 100, so Math.Min does not change it and no 100 percent report is
                    // sent here.
                    int progressPercentage = Math.Min(((milliseconds * 100) / 5000), 100);

                    ProgressParameter progressParams = new ProgressParameter();
                    progressParams.portName = portName;
                    progressParams.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                    ReportProgress(progressPercentage, progressParams);

                    Thread.Sleep(500);
                }
            }

            return (success == true) ? EResultCodeType.ERC_OK : EResultCodeType.ERC_FAILED;
        }

        /// <summary>
        /// First programming stage: loads the low-level-init applet, writes it to the device,
        /// writes a mailbox with every field set to zero, starts the applet with Go and polls until
        /// it stops running. Each failing step returns its own code, so the caller can tell which
        /// step stopped the sequence.
        /// </summary>
        private EResultCodeType LowLevelInitDevice(AtmelModel.Atmel device)
        {
            byte[] bytesApplet;

            AtmelModel.Atmel.EResultType resultType;
            // A null array means the applet could not be loaded.
            bytesApplet = device.LoadApplet(AtmelModel.Atmel.EAppletType.EA_LOW_LEVEL_INIT);

            if (bytesApplet == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            resultType = device.WriteApplet(bytesApplet);

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            AtmelModel.Atmel.LowLevelInitMailBox lowLevelInitMailBox = new AtmelModel.Atmel.LowLevelInitMailBox(device);

            // Header command 0x00 is the same command number that UploadFirmware and ResetAndGo
            // send in their first mailbox.
            lowLevelInitMailBox.parameters.header.command = 0x00;
            lowLevelInitMailBox.parameters.header.status = 0x00;

            lowLevelInitMailBox.parameters.body.comType = 0x00;
            lowLevelInitMailBox.parameters.body.crystalFreq = 0x00;
            lowLevelInitMailBox.parameters.body.extClk = 0x00;
            lowLevelInitMailBox.parameters.body.mode = 0x00;
            lowLevelInitMailBox.parameters.body.traceLevel = 0x00;

            resultType = lowLevelInitMailBox.Write();
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            // Go's bool is mapped onto EResultType so that the same success check is used as for
            // the other steps.
            if (device.Go() == true)
            {
                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
            }
            else
            {
                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
            }

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            // The loop repeats while the device answers ER_STILL_RUNNING, with each poll given 500
            // ms. Any other status ends it, and only ER_COMPLETED counts as success.
            do
            {
                resultType = device.Test_For_Go_Completed(500);
            } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

            if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
            {
                return EResultCodeType.ERC_COMPLETED_FAIL;
            }

            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Opens the port on the device field and checks that the device accepts terminal and
        /// binary mode and reports its chip id and version. It then runs the three programming
        /// stages in order, stopping at the first one that does not return ERC_OK.
        /// </summary>
        private EResultCodeType OperationProgramDevice(string portName, ProgressParameter.EDeviceType deviceType)
        {
            // Stays ERC_FAILED if any of the four checks below fails.
            EResultCodeType result = EResultCodeType.ERC_FAILED;

            if (device.Open(portName) == false)
            {
                return EResultCodeType.ERC_BAD_PORT;
            }

            uint chipId;
            string versionXml;

            // && short-circuits, so each check runs only when the previous one succeeded.
            if (device.Set_Terminal_Mode() == true
                && device.Set_Binary_Mode() == true
                && device.Read_Chip_Id(out chipId) == true
                && device.Read_Version(out versionXml) == true)
            {
                result = LowLevelInitDevice(device);
                if (result == EResultCodeType.ERC_OK)
                {
                    result = UploadFirmware(device);
                    if (result == EResultCodeType.ERC_OK)
                    {
                        result = ResetAndGo(device);
                    }
                }
            }

            // Reached on every normal return after a successful Open, whatever the stage results.
            // An exception bypasses it and goes to OnDoWork's handler, whose finally block
            // disposes the device.
            device.Close();

            return result;
        }

        private EResultCodeType UploadFirmware(AtmelModel.Atmel device)
        {
            //
            // ... The purpose of this function is to upload the firmware.
            //
            // Parameters:
            //      device - the opened device to program
            //
            // Returns:
            //      EResultCodeType.ERC_OK on success
            //      EResultCodeType.ERC_LOAD_APPLET_FAIL on failure to load the applet
            //      EResultCodeType.ERC_WRITE_APPLET_FAIL on failure to write the applet
            //      EResultCodeType.ERC_WRITE_MAILBOX_FAIL on failure to write the mailbox
            //      EResultCodeType.ERC_GO_FAIL on failure to go
            //      EResultCodeType.ERC_COMPLETED_FAIL on failure to complete
            //      EResultCodeType.ERC_BAD_FILE on file error
            //

            byte[] bytesApplet;
            // The flash applet is loaded and started with an init mailbox first; its reply
            // supplies the device-side buffer used for every chunk.
            AtmelModel.Atmel.EResultType resultType;

            bytesApplet = device.LoadApplet(AtmelModel.Atmel.EAppletType.EA_FLASH);
            if (bytesApplet == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            resultType = device.WriteApplet(bytesApplet);
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            AtmelModel.Atmel.FlashMailBox flashMailBox = new AtmelModel.Atmel.FlashMailBox(device);

            flashMailBox.parameters.header.command = 0x00;
            flashMailBox.parameters.header.status = 0x00;
            flashMailBox.parameters.initCommandIn.bank = 0x00;
            flashMailBox.parameters.initCommandIn.comType = 0x00;
            flashMailBox.parameters.initCommandIn.traceLevel = 0x00;

            resultType = flashMailBox.Write();
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            if (device.Go() == true)
            {
                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
            }
            else
            {
                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
            }

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            do
            {
                resultType = device.Test_For_Go_Completed(500);
            } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

            if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
            {
                return EResultCodeType.ERC_COMPLETED_FAIL;
            }

            // Read refreshes the mailbox parameters from the device, so initCommandOut holds the
            // applet's reply.
            flashMailBox.Read();

            uint offset = 0;
            // Every Write_Data below targets this same address, and bufferSize caps the length of
            // each chunk.
            uint bufferAddress = flashMailBox.parameters.initCommandOut.bufferAddress;
            uint bufferSize = flashMailBox.parameters.initCommandOut.bufferSize;

            // Read from the INI file, falling back to MainForm.DefaultBinaryPath.
            string binaryPath;

            // This function is sometimes executing on a background thread. The
            // following attempt to read the '.INI' ia not thread safe. This is
            // the only place where the '.INI' file is not defered to the GUI's
            // main thread.

            binaryPath = IniFileModel.IniFile.ReadString(IniFileModel.IniFile.MAIN_FORM, IniFileModel.IniFile.BINARY_PATH, MainForm.DefaultBinaryPath);

            long fileLength = 0;
            long totalBytesUploaded = 0;
            // -1 can never equal a computed percentage, so the first chunk always produces a
            // report.
            int lastProgress = -1;

            // A missing or unreadable path throws from FileInfo.Length and returns ERC_BAD_FILE
            // before anything is written.
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(binaryPath);
                fileLength = fileInfo.Length;
            }
            catch (Exception)
            {
                return EResultCodeType.ERC_BAD_FILE;
            }

            try
            {
                // Any exception in this block, including ones thrown by the device calls inside
                // the loop, is caught below and reported as ERC_BAD_FILE. The using blocks close
                // the file on every return.
                using (System.IO.FileStream s = new System.IO.FileStream(binaryPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.BinaryReader r = new System.IO.BinaryReader(s))
                    {
                        for (; ;)
                        {
                            // ReadBytes returns up to bufferSize bytes, and an empty array at end
                            // of file, which ends the loop.
                            byte[] bytesData = r.ReadBytes((int)(bufferSize));

                            // Update the progress bar.
                            totalBytesUploaded += bytesData.Length;
                            // Example: a 10000-byte file with a 4096-byte buffer reports 40, 81
                            // and 100 percent; the final empty read also gives 100 and is not
                            // reported again. A zero-length file makes this division throw, which
                            // the catch turns into ERC_BAD_FILE.
                            int progress = (int)(Math.Min(((totalBytesUploaded * 100) / fileLength), 100));
                            if (progress != lastProgress)
                            {
                                // Upload progress carries an otherwise empty ProgressParameter;
                                // only OperatingMode is filled in later, by OnProgressChanged.
                                ProgressParameter progressParameter = new ProgressParameter();
                                ReportProgress(progress, progressParameter);
                            }
                            lastProgress = progress;

                            // The check comes after the progress update, so the end-of-file read
                            // still passes through it.
                            if (bytesData.Length <= 0)
                            {
                                break;
                            }

                            // Copies the chunk into the device buffer. Command 0x02 then gives the
                            // applet the buffer address, the chunk length and the flash offset at
                            // which to place it.
                            device.Write_Data(bufferAddress, ref bytesData, bytesData.Length);

                            flashMailBox.parameters.header.command = 0x02;
                            flashMailBox.parameters.header.status = 0x00;
                            flashMailBox.parameters.writeCommandIn.bufferAddr = bufferAddress;
                            flashMailBox.parameters.writeCommandIn.bufferSize = (uint)bytesData.Length;
                            flashMailBox.parameters.writeCommandIn.memoryOffset = offset;

                            resultType = flashMailBox.Write();
                            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
                            {
                                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
                            }

                            if (device.Go() == true)
                            {
                                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
                            }
                            else
                            {
                                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
                            }

                            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
                            {
                                return EResultCodeType.ERC_GO_FAIL;
                            }

                            do
                            {
                                // Each chunk's poll waits up to 5000 ms, longer than the 500 ms
                                // used for the other commands.
                                resultType = device.Test_For_Go_Completed(5000);
                            } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

                            if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
                            {
                                return EResultCodeType.ERC_COMPLETED_FAIL;
                            }

                            // offset advances by the bytes actually written, so with a 4096-byte
                            // buffer chunks land at 0, 4096, 8192 and so on. Only the last chunk
                            // can be shorter.
                            offset += (uint)bytesData.Length;
                        }

                        // Runs once after the last chunk: command 0x06 with gpnvm action 0x01 on
                        // bits 0x01, followed by the same Go and poll sequence.
                        flashMailBox.parameters.header.command = 0x06;
                        flashMailBox.parameters.header.status = 0x00;
                        flashMailBox.parameters.gpnvmCommandIn.action = 0x01;	// ... Set
                        flashMailBox.parameters.gpnvmCommandIn.bitsOfNVM = 0x01;

                        resultType = flashMailBox.Write();
                        if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
                        {
                            return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
                        }

                        if (device.Go() == true)
                        {
                            resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
                        }
                        else
                        {
                            resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
                        }

                        if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
                        {
                            return EResultCodeType.ERC_GO_FAIL;
                        }

                        do
                        {
                            resultType = device.Test_For_Go_Completed(500);
                        } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

                        if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
                        {
                            return EResultCodeType.ERC_COMPLETED_FAIL;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return EResultCodeType.ERC_BAD_FILE;
            }

            // Reached only when every chunk and the final 0x06 command completed.
            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Third stage: loads the reset-and-go applet and sends it, through a FlashMailBox, the
        /// same init mailbox and 0x06 command that UploadFirmware sends. It then issues command
        /// 0xFE.
        /// </summary>
        private EResultCodeType ResetAndGo(AtmelModel.Atmel device)
        {
            byte[] bytesApplet;

            AtmelModel.Atmel.EResultType resultType;
            bytesApplet = device.LoadApplet(AtmelModel.Atmel.EAppletType.EA_RESET_AND_GO);

            if (bytesApplet == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            resultType = device.WriteApplet(bytesApplet);

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            // The flash mailbox layout is reused for this applet.
            AtmelModel.Atmel.FlashMailBox flashMailBox = new AtmelModel.Atmel.FlashMailBox(device);

            flashMailBox.parameters.header.command = 0x00;
            flashMailBox.parameters.header.status = 0x00;
            flashMailBox.parameters.initCommandIn.bank = 0x00;
            flashMailBox.parameters.initCommandIn.comType = 0x00;
            flashMailBox.parameters.initCommandIn.traceLevel = 0x00;

            resultType = flashMailBox.Write();
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            if (device.Go() == true)
            {
                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
            }
            else
            {
                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
            }

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            do
            {
                resultType = device.Test_For_Go_Completed(500);
            } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

            if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
            {
                return EResultCodeType.ERC_COMPLETED_FAIL;
            }

            flashMailBox.parameters.header.command = 0x06;
            flashMailBox.parameters.header.status = 0x00;
            flashMailBox.parameters.gpnvmCommandIn.action = 0x01;	// ... Set
            flashMailBox.parameters.gpnvmCommandIn.bitsOfNVM = 0x01;

            resultType = flashMailBox.Write();
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            if (device.Go() == true)
            {
                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
            }
            else
            {
                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
            }

            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            do
            {
                resultType = device.Test_For_Go_Completed(500);
            } while (resultType == AtmelModel.Atmel.EResultType.ER_STILL_RUNNING);

            if (resultType != AtmelModel.Atmel.EResultType.ER_COMPLETED)
            {
                return EResultCodeType.ERC_COMPLETED_FAIL;
            }

            // Only this command skips the completion poll; the method returns as soon as Go has
            // been called.
            flashMailBox.parameters.header.command = 0xFE;
            flashMailBox.parameters.header.status = 0x00;

            resultType = flashMailBox.Write();
            if (resultType != AtmelModel.Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            if (device.Go() == true)
            {
                resultType = AtmelModel.Atmel.EResultType.ER_SUCCESS;
            }
            else
            {
                resultType = AtmelModel.Atmel.EResultType.ER_FAIL;
            }

            // We do not wait for an answer back from the firmware and assume success.
            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Calls Bribemex.SyncTime and, only on success, reports ten steps 100 ms apart (0, 10, …
        /// 90 percent) over about one second.
        /// </summary>
        private EResultCodeType OperationSyncTime(string portName)
        {
            EResultCodeType result;

            if (Bribemex.SyncTime(portName) == true)
            {
                // Mimic indeterminate progress.
                for (int milliseconds = 0; milliseconds < 1000; milliseconds += 100)
                {
                    // milliseconds runs 0 to 900 in steps of 100, so the percentage never reaches
                    // 100.
                    int progressPercentage = Math.Min(((milliseconds * 100) / 1000), 100);

                    ProgressParameter progressParams = new ProgressParameter();
                    progressParams.portName = portName;
                    progressParams.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                    ReportProgress(progressPercentage, progressParams);

                    Thread.Sleep(100);
                }

                result = EResultCodeType.ERC_OK;
            }
            else
            {
                result = EResultCodeType.ERC_FAILED;
            }

            return result;
        }

        private EResultCodeType OperationUpdateBluetooth(string portName, Bribemex.EBluetoothMode bluetoothMode)
        {
            EResultCodeType result;

            // Same pattern as OperationSyncTime: ten 100 ms steps, and only after
            // Bribemex.UpdateBluetoothMode succeeds.
            if (Bribemex.UpdateBluetoothMode(portName, bluetoothMode) == true)
            {
                // Mimic indeterminate progress.
                for (int milliseconds = 0; milliseconds < 1000; milliseconds += 100)
                {
                    int progressPercentage = Math.Min(((milliseconds * 100) / 1000), 100);

                    ProgressParameter progressParams = new ProgressParameter();
                    progressParams.portName = portName;
                    progressParams.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                    ReportProgress(progressPercentage, progressParams);

                    Thread.Sleep(100);
                }

                result = EResultCodeType.ERC_OK;
            }
            else
            {
                result = EResultCodeType.ERC_FAILED;
            }

            return result;
        }
    }
}
