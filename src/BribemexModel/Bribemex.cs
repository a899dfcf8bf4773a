using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;

namespace ZalveRo.BribemexModel
{
    /// <summary>Talks to the firmware API of a programmed board over its
    ///          serial port: one command line, one answer line.</summary>
    public static class Bribemex
    {
        #region Declarations ..................................................

        private const int BAUD_RATE = 115200;
        private const int READ_TIMEOUT = 1000;              // ... milliseconds
        private const string OK = "OK";
        private const string ERROR = "ERROR";

        public enum EBluetoothMode
        {
            EBM_MIN,
            EBM_UNKNOWN = EBM_MIN,
            EBM_OFF,
            EBM_ON,

            EBM_MAX = EBM_ON
        };

        #endregion ........................................... Declarations
        #region Properties ....................................................

        /// <summary>The serial ports whose board answers the API.</summary>
        public static List<string> ComPortNames
        {
            get
            {
                List<string> portNames = new List<string>();

                foreach (string portName in SerialPort.GetPortNames())
                {
                    if (GetFirmwareVersion(portName) != null)
                    {
                        portNames.Add(portName);
                    }
                }

                return portNames;
            }
        }

        #endregion ............................................. Properties
        #region Methods .......................................................

        public static string GetFirmwareVersion(string port)
        {
            return Ask(port, "VERSION?");
        }

        public static string GetSerialNumber(string port)
        {
            return Ask(port, "SERIAL?");
        }

        /// <summary>The board erases its firmware and restarts blank in its boot loader.</summary>
        public static bool Reboot(string port)
        {
            return Ask(port, "REBOOT") == OK;
        }

        /// <summary>Sends the computer's local time.</summary>
        public static bool SyncTime(string port)
        {
            return Ask(port, "TIME " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)) == OK;
        }

        public static bool UpdateBluetoothMode(string port, EBluetoothMode mode)
        {
            return Ask(port, "BLUETOOTH " + (int)mode) == OK;
        }

        /// <summary>Opens the port, sends the command and reads the answer line.
        ///          Null when no board answers, or it answers ERROR.</summary>
        private static string Ask(string portName, string command)
        {
            string answer;

            try
            {
                using (SerialPort port = new SerialPort(portName, BAUD_RATE))
                {
                    port.ReadTimeout = READ_TIMEOUT;
                    port.WriteTimeout = READ_TIMEOUT;
                    port.Open();
                    port.DiscardInBuffer();
                    port.Write(command + "\r");
                    answer = port.ReadTo("\r\n");
                }
            }
            catch (Exception)
            {
                return null;
            }

            return (answer == ERROR) ? null : answer;
        }

        #endregion ................................................ Methods
    }
}
