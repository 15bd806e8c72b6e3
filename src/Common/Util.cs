using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;

namespace IxbeVio.Common
{
    /// <summary>
    /// Helpers shared by the whole program: the assembly's name and folder, registry paths, the
    /// wire width of type codes, and the link to the MIDlet.
    /// </summary>
    static class Util
    {
        #region Constants and Fields
        private const string GPS_MULTIPLEXER_KEY = @"System\CurrentControlSet\GPS Intermediate Driver\Multiplexer";
        private const int SMALL_SERVER_PORT = 1919;

        /// <summary>
        /// The MIDlet name that the GNIStarter passed after "-jar", if any.
        /// </summary>
        public static string nameFromGNIStarter;

        /// <summary>
        /// The link to the MIDlet; it listens from the program's start.
        /// </summary>
        public static SmallServer smallServer = new SmallServer(SMALL_SERVER_PORT);
        #endregion

        #region Native
        private struct DCB
        {
            public int DCBlength;
            public int BaudRate;
            public int fFlags;
            public short wReserved;
            public short XonLim;
            public short XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public short wReserved1;
        }

        [DllImport("coredll.dll", EntryPoint = "GetCommState", SetLastError = true)]
        private static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport("coredll.dll", EntryPoint = "SetCommState", SetLastError = true)]
        private static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);
        #endregion

        #region Assembly and folders
        public static string GetAssemblyName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public static string GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// The program's key under HKEY_CURRENT_USER.
        /// </summary>
        public static string GetRegistrySubFolderPath()
        {
            return @"Software\" + GetAssemblyName();
        }

        /// <summary>
        /// The folder of the running assembly, with a trailing separator.
        /// </summary>
        public static string GetWorkingDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
        }
        #endregion

        #region GPS and serial port
        /// <summary>
        /// The virtual port of the GPS Intermediate Driver, e.g. "COM4:"; empty when none is set.
        /// </summary>
        public static string GetGPSIntermediateDriverVirtualPortName()
        {
            string portName = string.Empty;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(GPS_MULTIPLEXER_KEY, false);
                if (key != null)
                {
                    object value = key.GetValue("DriverInterface");
                    key.Close();
                    if (value != null)
                    {
                        portName = value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog("Util", "GetGPSIntermediateDriverVirtualPortName", e.ToString());
            }
            return portName;
        }

        /// <summary>
        /// Sets the baud rate of an open serial port.
        /// </summary>
        public static void SetComPortBaudRate(IntPtr hPort, int baudRate)
        {
            DCB dcb = new DCB();
            dcb.DCBlength = Marshal.SizeOf(typeof(DCB));
            if (!GetCommState(hPort, ref dcb))
            {
                Log.WriteErrorToMainLog("Util", "SetComPortBaudRate", "GetCommState failed: " + Marshal.GetLastWin32Error());
                return;
            }
            dcb.BaudRate = baudRate;
            if (!SetCommState(hPort, ref dcb))
            {
                Log.WriteErrorToMainLog("Util", "SetComPortBaudRate", "SetCommState failed: " + Marshal.GetLastWin32Error());
            }
        }
        #endregion

        #region Bytes
        /// <summary>
        /// The width in which an inquiry writes its type code: the code byte and the four byte
        /// length field.
        /// </summary>
        public static int GetNoOfBytes(int code)
        {
            return 5;
        }

        public static byte[] CombineArrays(byte[] first, byte[] second)
        {
            byte[] combined = new byte[first.Length + second.Length];
            Array.Copy(first, combined, first.Length);
            Array.Copy(second, 0, combined, first.Length, second.Length);
            return combined;
        }

        /// <summary>
        /// Readable text of the first count bytes: printable ASCII and line breaks as they are,
        /// every other byte as [hex].
        /// </summary>
        public static string ToFriendlyString(byte[] data, int count)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < count && i < data.Length; i++)
            {
                byte b = data[i];
                if ((b >= 32 && b < 127) || b == '\r' || b == '\n')
                    text.Append((char)b);
                else
                    text.Append("[" + b.ToString("X2") + "]");
            }
            return text.ToString();
        }
        #endregion
    }
}
