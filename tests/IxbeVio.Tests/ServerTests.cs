using System;
using System.Text;
using System.Threading;
using IxbeVio.Common;
using IxbeVio.Communication.TCPIP;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using Microsoft.Win32;
using Xunit;

namespace IxbeVio.Tests
{
    /// <summary>
    /// Inquiries through Main as the program starts it.
    /// </summary>
    [Collection("Server")]
    public class ServerTests
    {
        private static readonly string Version = typeof(Main).Assembly.GetName().Version.ToString();

        [Fact]
        public void AppVersionInquiryIsAnsweredWithTheVersion()
        {
            Assert.Equal(Version, Encoding.UTF8.GetString(Client.Query("01 00000000")));
        }

        [Fact]
        public void HttpPostCarriesTheFrameAndGetsAnHttpHead()
        {
            byte[] request = Encoding.ASCII.GetBytes("POST / HTTP/1.1\r\nContent-Length: 5\r\n\r\n\x01\0\0\0\0");
            string reply = Encoding.UTF8.GetString(Client.Query(request));
            Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n" + Version, reply);
        }

        [Fact]
        public void UtcOffsetInquiryGivesWholeHours()
        {
            byte[] reply = Client.Query("5D 00000000");
            Assert.Equal(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours, BitConverter.ToInt32(reply, 0));
        }

        [Fact]
        public void InternalGPSAvailableFollowsTheDriverInterface()
        {
            const string key = @"System\CurrentControlSet\GPS Intermediate Driver\Multiplexer";
            Registry.LocalMachine.CreateSubKey(key).SetValue("DriverInterface", "COM4:");
            try
            {
                Assert.Equal(new byte[] { 1 }, Client.Query("05 00000000"));
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(key).DeleteValue("DriverInterface", false);
            }
            Assert.Equal(new byte[] { 0 }, Client.Query("05 00000000"));
        }

        [Fact]
        public void UnknownTypeIsClosedWithoutReply()
        {
            Assert.Empty(Client.Query("FF 00000000"));
        }

        [Fact]
        public void ClientSideReceivesTheReplyThroughTheHandler()
        {
            TCPIPConnectionHandler handler = new TCPIPConnectionHandler();
            WPAppVersionReply received = null;
            bool startOperation = true;
            ManualResetEvent done = new ManualResetEvent(false);
            handler.NewConnectionEstablished += delegate { handler.SendMessage(new WPAppVersionInquiry()); };
            handler.MessageReceived += delegate(WPMessageBase message, Guid id, bool start)
            {
                received = message as WPAppVersionReply;
                startOperation = start;
                done.Set();
            };

            handler.ConnectToServer("127.0.0.1", 4533);

            Assert.True(done.WaitOne(10000));
            Assert.Equal(Version, received.AppVersion);
            Assert.False(startOperation);
            handler.CloseAllConnections();
        }
    }

    public class ConvertionTests
    {
        [Fact]
        public void InquiriesFrameTheirPayloadAsTheServerParserReadsIt()
        {
            WPMessageBase parsed = null;
            IxbeVio.Protocols.CalrifenProtocol.WPServerParserHandler parser = new IxbeVio.Protocols.CalrifenProtocol.WPServerParserHandler();
            parser.DataParsed += delegate(WPMessageBase message) { parsed = message; };
            Func<WPMessageBase, WPMessageBase> roundTrip = delegate(WPMessageBase inquiry)
            {
                byte[] frame = inquiry.ToByteMessage();
                parsed = null;
                parser.Parse(frame, frame.Length, false);
                return parsed;
            };

            Assert.Equal(new[] { "600.wav", "100.wav" }, ((WPSoundInquiry)roundTrip(new WPSoundInquiry("600.wav;100.wav", 8))).FileList);
            Assert.Equal("000DB53487E6", ((WPConnectBluetoothGPSInquiry)roundTrip(new WPConnectBluetoothGPSInquiry("000DB53487E6"))).DeviceAddress);

            WPSendSMSInquiry wdp = (WPSendSMSInquiry)roundTrip(new WPSendSMSInquiry("+15555550100", "A test message.", 12081));
            Assert.Equal(WPSendSMSInquiry.SMSMessageTypes.Binary, wdp.SMSMessageType);
            Assert.Equal("+15555550100", wdp.PhoneNumber);
            Assert.Equal(12081, wdp.Port);
            Assert.Equal("A test message.", wdp.TextMessage);
            Assert.Equal(WPSendSMSInquiry.SMSMessageTypes.Text, ((WPSendSMSInquiry)roundTrip(new WPSendSMSInquiry("+1", "x"))).SMSMessageType);

            WPHTTPWebGatewayInquiry post = (WPHTTPWebGatewayInquiry)roundTrip(new WPHTTPWebGatewayInquiry("http://host/x", WPHTTPWebGatewayInquiry.MethodType.POST, new byte[] { 1, 2 }));
            Assert.Equal("http://host/x", post.Url);
            Assert.Equal(WPHTTPWebGatewayInquiry.MethodType.POST, post.Method);
            Assert.Equal(new byte[] { 1, 2 }, post.PostData);
        }

        [Fact]
        public void ByteOrdersOfTheWire()
        {
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, Convertion.ToByteArray(1, Util.GetNoOfBytes(1)));
            Assert.Equal(new byte[] { 0x34, 0x12, 0, 0 }, Convertion.ToByteArray(0x1234, 4));
            Assert.Equal(0x1234, Convertion.GetSize(new byte[] { 9, 0x34, 0x12, 0, 0 }, 1));
            Assert.Equal(0x1234, Convertion.ToInt(new byte[] { 0x34, 0x12 }, 2));
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, Convertion.ToByteArray(0x0102030405060708L, 8));

            byte[] bigEndian = Convertion.ToByteArray(0x0102030405060708L);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, bigEndian);
            Assert.Equal(0x0102030405060708L, Convertion.ToLong(bigEndian));
        }
    }
}
