using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxbeVio.Common;
using Microsoft.Win32;
using Xunit;

namespace IxbeVio.Tests
{
    /// <summary>
    /// The jobs that reach the phone, through Main and the native stand-ins, with the device
    /// settings of tests/IxbeVio.Tests/device.conf.
    /// </summary>
    [Collection("Server")]
    public class PhoneTests
    {
        /// <summary>
        /// DriverInterface under this HKLM key names the port the internal GPS opens. Tests set it
        /// and remove it afterwards.
        /// </summary>
        private const string GpsKey = @"System\CurrentControlSet\GPS Intermediate Driver\Multiplexer";

        private ServerFixture server;

        /// <summary>
        /// The shared fixture, used to restart the service.
        /// </summary>
        public PhoneTests(ServerFixture server)
        {
            this.server = server;
        }

        private static string Text(byte[] reply)
        {
            return Encoding.UTF8.GetString(reply);
        }

        [Fact]
        public void PlatformNameIsTheOemName()
        {
            Assert.Equal("Test Phone Inc", Text(Client.Query("5C 00000000")));
        }

        [Fact]
        public void SipInquiryMapsTheInputMethod()
        {
            Assert.Equal(new byte[] { 2 }, Client.Query("5B 00000000"));
        }

        /// <summary>
        /// device.conf sets the panel's locked flag: hidden has height 0 whatever the other flags.
        /// </summary>
        [Fact]
        public void ShownKeyboardLastsUntilHidden()
        {
            byte[] shown = null, heightShown = null, hidden = null, heightHidden = null;
            string lines = DeviceLog.Capture(delegate
            {
                shown = Client.Query("60 00000000");
                heightShown = Client.Query("64 00000000");
                hidden = Client.Query("61 00000000");
                heightHidden = Client.Query("64 00000000");
            });

            Assert.Equal(80, BitConverter.ToInt32(shown, 0));
            Assert.Equal(80, BitConverter.ToInt32(heightShown, 0));
            Assert.Equal(80, BitConverter.ToInt32(hidden, 0));
            Assert.Equal(0, BitConverter.ToInt32(heightHidden, 0));
            Assert.Contains("device: sip keyboard shown\ndevice: sip keyboard hidden", lines);
        }

        [Fact]
        public void CellTowerOverBinaryAndHttp()
        {
            const string tower = "CellID:1234 LAC:56 MCC:240 MNC:8";
            Assert.Equal(tower, Text(Client.Query("14 00000000")));
            // The same answer over HTTP comes behind the response head.
            Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n" + tower,
                Text(Client.Query(Encoding.ASCII.GetBytes("GET /?cellid=1 HTTP/1.1\r\n\r\n"))));
        }

        [Fact]
        public void IMEIInquiryGivesTheIMEI()
        {
            Assert.Equal("351234567890123", Text(Client.Query("62 00000000")));
        }

        [Fact]
        public void BacklightInquiryTurnsTheBacklightOn()
        {
            byte[] reply = null;
            string lines = DeviceLog.Capture(delegate { reply = Client.Query("07 00000000"); });
            Assert.Equal(new byte[] { 0 }, reply);
            Assert.Contains("device: power state on", lines);
        }

        [Fact]
        public void SoundPlaysEachFileAndRefusesLeavingTheFolder()
        {
            string folder = Util.GetWorkingDirectory() + "Sound";
            Directory.CreateDirectory(folder);
            byte[] wav = Encoding.ASCII.GetBytes("RIFF\x24\0\0\0WAVEfmt ");
            File.WriteAllBytes(Path.Combine(folder, "a.wav"), wav);
            File.WriteAllBytes(Path.Combine(folder, "b.wav"), wav);
            // Placed one level above Sound, where ../x.wav from that folder would lead.
            File.WriteAllBytes(Path.Combine(Util.GetWorkingDirectory(), "x.wav"), wav);

            byte[] reply = null;
            string lines = DeviceLog.Capture(delegate { reply = Client.Query(Client.Frame(9, "a.wav;../x.wav;b.wav")); });

            Assert.Equal(new byte[] { 0 }, reply);
            Assert.Contains("Sound/a.wav\ndevice: sound played ", lines);
            Assert.Contains("Sound/b.wav", lines);
            // Refusing the name that leaves the folder still lets the other two files play.
            Assert.DoesNotContain("x.wav", lines);
        }

        [Fact]
        public void SmsAsTextOrWdpAndTooLongNumberRefused()
        {
            byte[] text = null, wdp = null, tooLong = null;
            string lines = DeviceLog.Capture(delegate
            {
                // 0 after the colon gives a text SMS; 12081 gives a WDP one, logged with that port
                // on both ends.
                text = Client.Query(Client.Frame(6, "+15555550100:0;hello"));
                wdp = Client.Query(Client.Frame(6, "+15555550100:12081;hello"));
                // A 65-digit number is refused and never reaches the device log.
                tooLong = Client.Query(Client.Frame(6, new string('1', 65) + ":0;hello"));
            });

            Assert.Equal(new byte[] { 1 }, text);
            Assert.Equal(new byte[] { 1 }, wdp);
            Assert.Equal(new byte[] { 0 }, tooLong);
            Assert.Contains("device: sms text to=+15555550100 body=hello", lines);
            Assert.Contains("device: sms wdp from=+15555550100:12081 to=+15555550100:12081 body=hello", lines);
            Assert.DoesNotContain("111111", lines);
        }

        [Fact]
        public void InternalGpsStreamsTheFileToEveryClientUntilTheLastGoes()
        {
            Registry.LocalMachine.CreateSubKey(GpsKey).SetValue("DriverInterface", "COM4:");
            try
            {
                // The service starts anew and both clients ask at the same moment, as its first
                // request: two joins of the new shared operation meet. Idle pool threads let each
                // connection's read complete on a thread of its own, as in the service.
                ThreadPool.SetMinThreads(8, 8);
                this.server.Restart();
                string lines = DeviceLog.Capture(delegate(Func<string> linesSoFar)
                {
                    TcpClient first = new TcpClient("127.0.0.1", 4533);
                    TcpClient second = new TcpClient("127.0.0.1", 4533);
                    // Both threads pass the barrier together, so the two inquiries reach the
                    // service at nearly the same moment.
                    Barrier together = new Barrier(2);
                    Thread sender = new Thread(delegate() { together.SignalAndWait(); Send(second); });
                    sender.Start();
                    together.SignalAndWait();
                    Send(first);
                    sender.Join();
                    // The file's sentence reaches whoever had joined when the device was read;
                    // the placeholder sentence, repeated once the file is read, reaches both.
                    string received = ReadUntil(first, "$GPRMC,172905,V", "$GPRMC,172905,V") + ReadUntil(second, "$GPRMC,172905,V");

                    // With the first client gone the second still receives, because the shared
                    // operation runs while any client remains.
                    first.Close();
                    received += ReadUntil(second, "$GPRMC,172905,V");
                    second.Close();
                    Assert.Contains("$GPGGA,123519", received);
                    // The device closes only after the last client leaves; this waits up to 30
                    // seconds for that.
                    DateTime end = DateTime.Now.AddSeconds(30);
                    while (DateTime.Now < end && !linesSoFar().Contains("gps device closed"))
                        Thread.Sleep(200);
                });
                Assert.Contains("device: gps device opened", lines);
                Assert.Contains("device: gps device closed", lines);
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(GpsKey).DeleteValue("DriverInterface", false);
            }
        }

        [Fact]
        public void InternalGpsOnAnInvalidPortClosesTheConnection()
        {
            Registry.LocalMachine.CreateSubKey(GpsKey).SetValue("DriverInterface", "XYZ1:");
            try
            {
                // A port name the GPS cannot open ends the connection with no reply.
                Assert.Empty(Client.Query("04 00000000"));
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(GpsKey).DeleteValue("DriverInterface", false);
            }
        }

        private static void Send(TcpClient client)
        {
            // A read that hangs fails after 20 seconds.
            client.GetStream().ReadTimeout = 20000;
            // Writes the five bytes of the frame and does not wait for a reply.
            client.GetStream().Write(Client.FromHex("04 00000000"), 0, 5);
        }

        /// <summary>
        /// Reads until each text has arrived, each after the one before it, within ten seconds, and
        /// returns what was read.
        /// </summary>
        private static string ReadUntil(TcpClient client, params string[] texts)
        {
            string data = string.Empty;
            byte[] buffer = new byte[4096];
            // position moves past each match, so a text listed twice needs two occurrences, in
            // order.
            int found = 0, position = 0;
            DateTime end = DateTime.Now.AddSeconds(10);
            while (found < texts.Length)
            {
                // The deadline is checked only between reads; a single Read can still block until
                // the stream's read timeout.
                Assert.True(DateTime.Now < end, "not found in: " + data);
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                Assert.True(read > 0, "closed after: " + data);
                // The search covers all data so far, so a text cut across two reads is still
                // found.
                data += Encoding.ASCII.GetString(buffer, 0, read);
                int index;
                while (found < texts.Length && (index = data.IndexOf(texts[found], position)) >= 0)
                {
                    position = index + texts[found].Length;
                    found++;
                }
            }
            return data;
        }
    }
}
