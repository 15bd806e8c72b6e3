using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using Xunit;

namespace IxbeVio.Tests
{
    /// <summary>
    /// System time, the HTTP web gateway and Bluetooth, through Main.
    /// </summary>
    [Collection("Server")]
    public class GatewayTests
    {
        [Fact]
        public void SystemTimeIsLocalTicksSince1970()
        {
            // Taken before the query, so the reply can only be later. Up to five seconds
            // (50,000,000 ticks) covers the round trip.
            long expected = DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks;
            long ticks = BitConverter.ToInt64(Client.Query("5F 00000000"), 0);
            Assert.InRange(ticks - expected, 0, TimeSpan.TicksPerSecond * 5);
        }

        [Fact]
        public void WebGatewayFetchesWithGetAndPost()
        {
            int port = FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Thread serverThread = new Thread(delegate()
            {
                // Exactly three requests are answered: the GET, the POST and the split POST. Each
                // reply echoes the method, the path with its query, and the body.
                for (int i = 0; i < 3; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            serverThread.Start();
            try
            {
                string url = "http://127.0.0.1:" + port + "/map?z=1";
                byte[] get = new WPHTTPWebGatewayInquiry(url, WPHTTPWebGatewayInquiry.MethodType.GET, new byte[0]).ToByteMessage();
                byte[] post = new WPHTTPWebGatewayInquiry(url, WPHTTPWebGatewayInquiry.MethodType.POST, Encoding.UTF8.GetBytes("a=1")).ToByteMessage();

                // An empty body leaves the trailing space.
                Assert.Equal("GET /map?z=1 ", Encoding.UTF8.GetString(Client.Query(get)));

                // The binary message sent as an HTTP POST body; its reply comes behind a response
                // head.
                byte[] head = Encoding.ASCII.GetBytes("POST / HTTP/1.1\r\nContent-Length: " + post.Length + "\r\n\r\n");
                byte[] request = new byte[head.Length + post.Length];
                head.CopyTo(request, 0);
                post.CopyTo(request, head.Length);
                Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\nPOST /map?z=1 a=1", Encoding.UTF8.GetString(Client.Query(request)));

                // The same POST with its url's part coming later: the message is whole only then.
                using (TcpClient client = new TcpClient("127.0.0.1", 4533))
                {
                    int split = head.Length + 5 + 3;
                    // A hang fails after 30 seconds. ReadToEnd returns once the service closes the
                    // connection.
                    client.GetStream().ReadTimeout = 30000;
                    client.GetStream().Write(request, 0, split);
                    // Gives the service time to read the first part alone, as an incomplete
                    // message.
                    Thread.Sleep(500);
                    client.GetStream().Write(request, split, request.Length - split);
                    Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\nPOST /map?z=1 a=1", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                serverThread.Join(10000);
                server.Close();
            }

            // The listener is closed by now, so the fetch fails and the reply is empty.
            byte[] unreachable = new WPHTTPWebGatewayInquiry("http://127.0.0.1:" + port + "/", WPHTTPWebGatewayInquiry.MethodType.GET, new byte[0]).ToByteMessage();
            Assert.Empty(Client.Query(unreachable));
        }

        [Fact]
        public void BluetoothDeviceListIsEmptyWhenTheLicenceRefuses()
        {
            // Over HTTP the empty list still comes behind the response head, which a type that no
            // operation answers never gets.
            byte[] request = Encoding.ASCII.GetBytes("POST / HTTP/1.1\r\nContent-Length: 5\r\n\r\n\x02\0\0\0\0");
            Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n", Encoding.ASCII.GetString(Client.Query(request)));
        }

        [Fact]
        public void ConnectBluetoothGpsIsCompletedWhenTheLicenceRefuses()
        {
            Assert.Empty(Client.Query(Client.Frame(3, "000DB53487E6")));
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a port; stopping the listener frees it for HttpListener.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
