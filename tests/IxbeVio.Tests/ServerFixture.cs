using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxbeVio.Tests
{
    /// <summary>
    /// One Main for the whole run, listening on 4533 as the program starts it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        internal Main Main { get; private set; }

        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("IXBEVIO_DEVICE_SETTINGS", Path.Combine(Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location), "device.conf"));
            this.Main = new Main();
        }

        /// <summary>
        /// Stops this Main's server and starts a new Main, as the service starts anew.
        /// </summary>
        public void Restart()
        {
            this.Dispose();
            this.Main = new Main();
        }

        /// <summary>
        /// Frees the port for the window's own server, as Main's finalizer would.
        /// </summary>
        public void Dispose()
        {
            typeof(Main).GetMethod("CleanUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this.Main, null);
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// A plain TCP client: writes one request and reads until the server closes.
    /// </summary>
    internal static class Client
    {
        public static byte[] Query(byte[] request, int port = 4533)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 30000;
                stream.Write(request, 0, request.Length);
                MemoryStream reply = new MemoryStream();
                byte[] buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    reply.Write(buffer, 0, read);
                return reply.ToArray();
            }
        }

        public static byte[] Query(string hex)
        {
            return Query(FromHex(hex));
        }

        /// <summary>
        /// A frame: type byte, four byte length, then the text's UTF-8 bytes.
        /// </summary>
        public static byte[] Frame(byte type, string payload)
        {
            byte[] body = Encoding.UTF8.GetBytes(payload);
            List<byte> frame = new List<byte> { type };
            frame.AddRange(BitConverter.GetBytes(body.Length));
            frame.AddRange(body);
            return frame.ToArray();
        }

        public static byte[] FromHex(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }
    }

    /// <summary>
    /// Captures what the process writes to standard error, where the stand-ins write their
    /// "device:" lines.
    /// </summary>
    internal static class DeviceLog
    {
        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int dup(int fd);

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int open(string path, int flags, int mode);

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// Runs the action with standard error going to a file; the action is handed a reader
        /// of what was captured so far.
        /// </summary>
        public static string Capture(Action<Func<string>> action)
        {
            string path = Path.GetTempFileName();
            Console.Error.Flush();
            int saved = dup(2);
            int file = open(path, 0x201, 420);
            dup2(file, 2);
            close(file);
            try
            {
                action(delegate { return File.ReadAllText(path); });
            }
            finally
            {
                Console.Error.Flush();
                dup2(saved, 2);
                close(saved);
            }
            string lines = File.ReadAllText(path);
            File.Delete(path);
            return lines;
        }
    }
}
