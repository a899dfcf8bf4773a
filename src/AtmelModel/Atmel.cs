/*
 * Drives a board's SAM-BA monitor over a serial port. It opens the port, sends ASCII commands that
 * end in '#', and reads back either a text line or a fixed number of raw bytes. Applets are copied
 * to APPLET_ADDRESS and started with Go. Their parameters travel through a mailbox 0x40 bytes past
 * that address, which MailBox<T> writes and reads. MailBox<T>.Write stores the command word it
 * sent in mailBoxCommand, and Test_For_Go_Completed compares the mailbox against it, so a mailbox
 * must be written before polling. Every monitor command needs a port opened by Open.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalveRo.AtmelModel
{
    /// <summary>Talks to the Atmel SAM-BA boot loader of a blank board over
    ///          its USB CDC serial port.</summary>
    public class Atmel : IDisposable
    {
        #region Declarations ..................................................

        private const int BAUD_RATE = 115200;
        /// <summary>
        /// Applies to both reads and writes. When it expires the port throws, and the helpers below
        /// turn that into false or ER_FAIL.
        /// </summary>
        private const int READ_TIMEOUT = 500;               // ... milliseconds
        private const uint APPLET_ADDRESS = 0x20000800;
        /// <summary>
        /// The mailbox begins 64 bytes after the applet's start, e.g. at 0x20000840 for the applet
        /// address above.
        /// </summary>
        private const uint MAILBOX_ADDRESS = APPLET_ADDRESS + 0x40;
        private const uint CHIPID_CIDR = 0x400E0740;

        /// <summary>
        /// Null until Open succeeds and again after Close. Commands sent while it is null throw
        /// inside their try blocks and so report failure.
        /// </summary>
        private SerialPort port;
        /// <summary>
        /// The first word of the last mailbox written by MailBox&lt;T&gt;.Write.
        /// Test_For_Go_Completed waits for the bitwise complement of this value.
        /// </summary>
        private uint mailBoxCommand;

        #region Enumerations ..................................................

        public enum EPortType { EPT_MIN, EPT_CDC = EPT_MIN, EPT_MAX = EPT_CDC };

        /// <summary>
        /// ER_STILL_RUNNING and ER_COMPLETED come only from Test_For_Go_Completed; every other
        /// method here returns ER_SUCCESS or ER_FAIL.
        /// </summary>
        public enum EResultType
        {
            ER_MIN,
            ER_SUCCESS = ER_MIN,
            ER_FAIL,
            ER_STILL_RUNNING,
            ER_COMPLETED,

            ER_MAX = ER_COMPLETED
        };

        /// <summary>
        /// The values index the file-name table in LoadApplet, so their order must match it.
        /// </summary>
        public enum EAppletType
        {
            EA_MIN,
            EA_LOW_LEVEL_INIT = EA_MIN,
            EA_FLASH,
            EA_RESET_AND_GO,

            EA_MAX = EA_RESET_AND_GO
        };

        #endregion ............................................. Enumerations
        #region Mailboxes .....................................................

        // The applet's mailbox sits in the board's memory just after the
        // applet's entry: word 0 the command, word 1 the status, then the
        // arguments. The arguments are one union: the command decides which
        // set is in use.

        public struct MailBoxHeader { public uint command; public uint status; }

        public struct LowLevelInitBody { public uint comType; public uint traceLevel; public uint mode; public uint crystalFreq; public uint extClk; }

        /// <summary>
        /// Marshalled in declaration order as seven 4-byte words, 8 for the header plus 20 for the
        /// body, giving 28 bytes.
        /// </summary>
        public struct LowLevelInitParameters { public MailBoxHeader header; public LowLevelInitBody body; }

        public struct InitCommandIn { public uint comType; public uint traceLevel; public uint bank; }

        public struct InitCommandOut { public uint memorySize; public uint bufferAddress; public uint bufferSize; }

        public struct WriteCommandIn { public uint bufferAddr; public uint bufferSize; public uint memoryOffset; }

        public struct GpnvmCommandIn { public uint action; public uint bitsOfNVM; }

        /// <summary>
        /// The explicit layout overlays the four argument structs at offset 8, right after the
        /// header, so one block serves every flash command. Its size is 8 plus the largest member's
        /// 12, giving 20 bytes. InitCommandIn and InitCommandOut share the same bytes, so values
        /// the applet writes back replace the inputs once the mailbox is read.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FlashParameters
        {
            [FieldOffset(0)] public MailBoxHeader header;
            [FieldOffset(8)] public InitCommandIn initCommandIn;
            [FieldOffset(8)] public InitCommandOut initCommandOut;
            [FieldOffset(8)] public WriteCommandIn writeCommandIn;
            [FieldOffset(8)] public GpnvmCommandIn gpnvmCommandIn;
        }

        /// <summary>
        /// Holds one mailbox image in parameters and moves it between host and board as raw bytes
        /// laid out by the marshaller. The first marshalled word of T is taken as the command.
        /// </summary>
        public class MailBox<T> where T : struct
        {
            private Atmel device;
            public T parameters;

            public MailBox(Atmel deviceIn)
            {
                device = deviceIn;
            }

            /// <summary>Put the mailbox into the board's memory.</summary>
            public EResultType Write()
            {
                // The buffer is pinned so its address stays fixed while the marshaller copies the
                // struct into it. It is released before the serial write, which works on the
                // managed array.
                byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                Marshal.StructureToPtr(parameters, handle.AddrOfPinnedObject(), false);
                handle.Free();

                // Bytes 0 to 3 are the header's command word in the host's byte order. It is
                // remembered so the completion poll can recognise the applet's answer to this
                // write.
                device.mailBoxCommand = BitConverter.ToUInt32(bytes, 0);
                return device.Write_Data(MAILBOX_ADDRESS, ref bytes, bytes.Length);
            }

            /// <summary>Fetch the mailbox back from the board's memory.</summary>
            public EResultType Read()
            {
                byte[] bytes;
                // Asks for exactly the struct's size, e.g. 20 bytes for FlashParameters, and fails
                // if fewer arrive before the timeout.
                if (device.Read_Data(MAILBOX_ADDRESS, Marshal.SizeOf(typeof(T)), out bytes) == false)
                {
                    return EResultType.ER_FAIL;
                }

                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                // Replaces all of parameters, including fields the caller set before writing.
                parameters = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                handle.Free();
                return EResultType.ER_SUCCESS;
            }
        }

        public class LowLevelInitMailBox : MailBox<LowLevelInitParameters>
        {
            public LowLevelInitMailBox(Atmel device) : base(device) { }
        }

        public class FlashMailBox : MailBox<FlashParameters>
        {
            public FlashMailBox(Atmel device) : base(device) { }
        }

        #endregion ................................................ Mailboxes
        #endregion ........................................... Declarations

        #region Port ..........................................................

        /// <summary>
        /// Returns false instead of throwing, and any failure leaves port null.
        /// </summary>
        public bool Open(string portName)
        {
            try
            {
                port = new SerialPort(portName, BAUD_RATE);
                port.ReadTimeout = READ_TIMEOUT;
                port.WriteTimeout = READ_TIMEOUT;
                port.Open();
                // Drops bytes already waiting, so the first answer read belongs to the first
                // command sent.
                port.DiscardInBuffer();
            }
            catch (Exception)
            {
                // Disposes a port that was created but could not be opened.
                Close();
                return false;
            }

            return true;
        }

        public void Close()
        {
            if (port != null)
            {
                port.Dispose();
                port = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>The serial ports whose board answers as a SAM-BA monitor.</summary>
        public static List<string> Boot_Scan(EPortType portType)
        {
            // Each port gets a fresh instance, closed by using before the next port is tried. A
            // port counts only if it opens and answers the version command with a line ending in
            // line feed and carriage return within the timeout.
            List<string> portNames = new List<string>();

            foreach (string portName in SerialPort.GetPortNames())
            {
                using (Atmel device = new Atmel())
                {
                    string version;
                    if (device.Open(portName) == true && device.Read_Version(out version) == true)
                    {
                        portNames.Add(portName);
                    }
                }
            }

            return portNames;
        }

        #endregion ..................................................... Port
        #region Monitor commands ..............................................

        /// <summary>
        /// Reading up to the prompt consumes it, so it is not taken for the answer to a later
        /// command.
        /// </summary>
        public bool Set_Terminal_Mode()
        {
            string answer;
            return Send("T#") && ReadTo("\n\r>", out answer);
        }

        /// <summary>
        /// Consuming the line end keeps it out of the next raw byte read.
        /// </summary>
        public bool Set_Binary_Mode()
        {
            string answer;
            return Send("N#") && ReadTo("\n\r", out answer);
        }

        public bool Read_Chip_Id(out uint chipId)
        {
            return Read_Word(CHIPID_CIDR, out chipId);
        }

        public bool Read_Version(out string version)
        {
            version = null;
            return Send("V#") && ReadTo("\n\r", out version);
        }

        /// <summary>
        /// Sends the header S{address},{length}# in hex, e.g. S20000840,14# for a 20-byte flash
        /// mailbox, then the first length bytes of data. No reply is read, so success only means
        /// the bytes were handed to the port.
        /// </summary>
        public EResultType Write_Data(uint address, ref byte[] data, int length)
        {
            if (Send(String.Format("S{0:X},{1:X}#", address, length)) == false)
            {
                return EResultType.ER_FAIL;
            }

            try
            {
                port.Write(data, 0, length);
            }
            catch (Exception)
            {
                return EResultType.ER_FAIL;
            }

            return EResultType.ER_SUCCESS;
        }

        private bool Read_Data(uint address, int length, out byte[] data)
        {
            data = null;
            // R{address},{length}# makes the monitor send back length raw bytes, which Read_Bytes
            // collects.
            return Send(String.Format("R{0:X},{1:X}#", address, length)) && Read_Bytes(length, out data);
        }

        private bool Read_Word(uint address, out uint value)
        {
            byte[] data = null;
            // The w command returns four raw bytes, which BitConverter reads in the host's byte
            // order. value is 0 on failure.
            bool success = Send(String.Format("w{0:X},#", address)) && Read_Bytes(4, out data);
            value = success ? BitConverter.ToUInt32(data, 0) : 0;
            return success;
        }

        #endregion ......................................... Monitor commands
        #region Applets .......................................................

        /// <summary>
        /// The file name is picked by the enum's integer value, e.g. EA_FLASH (1) gives
        /// AtmelModel.Applets.Flash.bin.
        /// </summary>
        public byte[] LoadApplet(EAppletType appletType)
        {
            string[] names = { "LowLevelInit.bin", "Flash.bin", "ResetAndGo.bin" };
            return ResourceModel.Resources.GetResourceAsBytes("AtmelModel.Applets." + names[(int)appletType]);
        }

        /// <summary>
        /// The whole image goes to APPLET_ADDRESS. An image longer than 0x40 bytes also covers the
        /// mailbox region, so the mailbox has to be written after the applet.
        /// </summary>
        public EResultType WriteApplet(byte[] applet)
        {
            return Write_Data(APPLET_ADDRESS, ref applet, applet.Length);
        }

        /// <summary>
        /// Only sends the start command and reads no answer; completion is found by
        /// Test_For_Go_Completed.
        /// </summary>
        public bool Go()
        {
            return Send(String.Format("G{0:X}#", APPLET_ADDRESS));
        }

        /// <summary>Polls the mailbox until the applet acknowledges the last
        ///          command written, or the time runs out.</summary>
        public EResultType Test_For_Go_Completed(int milliseconds)
        {
            // The do-while polls at least once, so even 0 milliseconds gives one look at the
            // mailbox.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);

            do
            {
                uint command;
                uint status;

                if (Read_Word(MAILBOX_ADDRESS, out command) == false
                    || Read_Word(MAILBOX_ADDRESS + 4, out status) == false)
                {
                    return EResultType.ER_FAIL;
                }

                // The applet acknowledges by writing the bitwise complement of the command it got,
                // e.g. 0x00000001 becomes 0xFFFFFFFE. A status of 0 then means success, and any
                // other status means failure.
                if (command == ~mailBoxCommand)
                {
                    return (status == 0) ? EResultType.ER_COMPLETED : EResultType.ER_FAIL;
                }

                // Each round costs two word reads; the pause spaces the rounds out until the
                // deadline.
                Thread.Sleep(10);
            } while (DateTime.Now < end);

            return EResultType.ER_STILL_RUNNING;
        }

        #endregion .................................................. Applets
        #region Internals .....................................................

        /// <summary>
        /// Writes the text in the port's encoding. Any exception, a timeout included, becomes
        /// false.
        /// </summary>
        private bool Send(string command)
        {
            try
            {
                port.Write(command);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked, so the loop repeats until length
        /// bytes are in. A timeout throws and ends with false. With length 0 the loop never runs
        /// and an empty array is returned.
        /// </summary>
        private bool Read_Bytes(int length, out byte[] data)
        {
            data = new byte[length];

            try
            {
                for (int offset = 0; offset < length; )
                {
                    offset += port.Read(data, offset, length - offset);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the text before the terminator and consumes the terminator. On a timeout or any
        /// other error it returns false and leaves answer null.
        /// </summary>
        private bool ReadTo(string terminator, out string answer)
        {
            answer = null;

            try
            {
                answer = port.ReadTo(terminator);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion ................................................ Internals
    }
}
