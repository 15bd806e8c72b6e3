using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IxbeVio.Tests
{
    /// <summary>
    /// The TestMain window as the window start creates it, under Xvfb.
    /// </summary>
    [Collection("Window")]
    public class TestMainTests
    {
        [Fact]
        public void StartServerThenAppVersionInquiryShowsTheReply()
        {
            string output = null;
            Exception error = null;
            Thread uiThread = new Thread(delegate()
            {
                try
                {
                    TestMain window = new TestMain();
                    window.Show();
                    Click(window, "miStartServer");
                    Click(window, "miAppVersionInquiry");
                    TextBox box = (TextBox)Field(window, "tbOutput");
                    DateTime end = DateTime.Now.AddSeconds(20);
                    while (!box.Text.Contains("Message received: AppVersionReply") && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    output = box.Text;
                    Click(window, "miStopServer");
                    window.Close();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            uiThread.Join();

            Assert.Null(error);
            Assert.Contains("Message to send: AppVersionReply", output);
            Assert.Contains("Message received: AppVersionReply\n" + typeof(Main).Assembly.GetName().Version, output);
        }

        private static object Field(TestMain window, string name)
        {
            return typeof(TestMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        private static void Click(TestMain window, string menuItem)
        {
            ((MenuItem)Field(window, menuItem)).PerformClick();
        }
    }
}
