using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IxbeVio.Common;
using Microsoft.Win32;
using Xunit;

namespace IxbeVio.Tests
{
    /// <summary>
    /// External-API commands through Main, the launcher stand-in and the MIDlet link.
    /// </summary>
    [Collection("Server")]
    public class MIDletTests
    {
        private static string Commands
        {
            get
            {
                string path = Util.GetWorkingDirectory() + "midlet-commands.txt";
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
        }

        [Fact]
        public void ExternalApiCommandIsAnsweredByTheMIDlet()
        {
            const string route = "1;5770111;1197096;Apa;;;Detta ar en destination;swe;Goteborg;41123;Kungsgatan";
            // The MIDlet's reply repeats the command behind its prefix, for a long route and for a
            // short one.
            Assert.Equal("IxbeVioMIDlet done: " + route, Encoding.UTF8.GetString(Client.Query(Client.Frame(0x5E, route))));
            Assert.Equal("IxbeVioMIDlet done: 9;swe;Ikea", Encoding.UTF8.GetString(Client.Query(Client.Frame(0x5E, "9;swe;Ikea"))));
        }

        [Fact]
        public void WidgetGetsAnEmptyReplyAndTheMIDletTheCommand()
        {
            string before = Commands;
            // Both %20 and + decode to a space, so the command arrives as "4 near by".
            byte[] reply = Client.Query(Encoding.ASCII.GetBytes("GET /?cmd=4%20near+by HTTP/1.1\r\n\r\n"));

            Assert.Equal("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n", Encoding.UTF8.GetString(reply));
            Assert.Contains("4 near by" + Environment.NewLine, Commands.Substring(before.Length));
        }

        [Fact]
        public void NoMIDletAnsweringGivesAnEmptyReply()
        {
            // A launcher path that does not exist, so no new MIDlet can be started. The finally
            // removes it, and false keeps a missing value from throwing.
            RegistryKey settings = Registry.CurrentUser.CreateSubKey(Util.GetRegistrySubFolderPath());
            settings.SetValue("MIDletLauncher", Util.GetWorkingDirectory() + "NoSuchLauncher.exe");
            try
            {
                // The MIDlet that connected last quits at once.
                new TcpClient("127.0.0.1", 1919).Close();
                Assert.Empty(Client.Query(Client.Frame(0x5E, "5")));
            }
            finally
            {
                settings.DeleteValue("MIDletLauncher", false);
            }
        }
    }

    /// <summary>
    /// TestMain standing in for the MIDlet on the running service's MIDlet link.
    /// </summary>
    [Collection("Server")]
    public class TestMainMIDletLinkTests
    {
        [Fact]
        public void ConnectToSmallServerShowsTheCommandAndAnswersReply1()
        {
            RegistryKey settings = Registry.CurrentUser.CreateSubKey(Util.GetRegistrySubFolderPath());
            // As above, no launcher can start a MIDlet, so only this window answers.
            settings.SetValue("MIDletLauncher", Util.GetWorkingDirectory() + "NoSuchLauncher.exe");
            string reply = null, output = null;
            Thread uiThread = new Thread(delegate()
            {
                TestMain window = new TestMain();
                window.Show();
                // Sent from another thread, because PerformClick blocks this one until the click's
                // handler returns.
                Thread inquiry = new Thread(delegate()
                {
                    // Lets the click begin before the inquiry is sent.
                    Thread.Sleep(500);
                    reply = Encoding.UTF8.GetString(Client.Query(Client.Frame(0x5E, "7;swe;Goteborg;;Stor")));
                    // A MIDlet connecting after it ends the window's second wait for a command.
                    new TcpClient("127.0.0.1", 1919);
                });
                inquiry.Start();
                ((MenuItem)typeof(TestMain).GetField("miConnectToSmallServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window)).PerformClick();
                // Read after the click returns, so it holds everything the handler wrote.
                output = ((TextBox)typeof(TestMain).GetField("tbOutput", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window)).Text;
                // Joined before the window closes, so reply is set by the time the UI thread ends.
                inquiry.Join();
                window.Close();
            });
            // Windows Forms needs a single-threaded apartment.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            try
            {
                // Fails rather than hangs if the window has not finished within a minute.
                Assert.True(uiThread.Join(60000));
            }
            finally
            {
                settings.DeleteValue("MIDletLauncher", false);
            }

            Assert.Equal("Reply1", reply);
            Assert.Contains("Received:7;swe;Goteborg;;Stor\r\n", output);
        }
    }

    /// <summary>
    /// The program as its start runs it, in a process of its own.
    /// </summary>
    [Collection("Program")]
    public class ProgramTests
    {
        /// <summary>
        /// Starts the program; what it and the programs it starts write on standard error is
        /// added to standardError.
        /// </summary>
        private static Process Start(string arguments, StringBuilder standardError)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", "IxbeVio.exe " + arguments);
            process.StartInfo.WorkingDirectory = Util.GetWorkingDirectory();
            // Must be false for standard error to be redirected.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            // Called on another thread for each line, and once with null at the end, which appends
            // an empty line. Hence the lock, which Contains takes as well.
            process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                lock (standardError)
                    standardError.AppendLine(e.Data);
            };
            process.Start();
            process.BeginErrorReadLine();
            return process;
        }

        private static bool Contains(StringBuilder standardError, string text)
        {
            lock (standardError)
                return standardError.ToString().Contains(text);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 200 ms for up to 30 s, then tests once more, so a condition met right at
            // the end still counts.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(200);
            return condition();
        }

        private static void Kill(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            // The MIDlet it started keeps its standard error open, so the wait is for the exit
            // alone.
            process.WaitForExit(10000);
        }

        [Fact]
        public void FirstStartInstallsTheMIDletAndTheNextCleansUpAndStartsIt()
        {
            string folder = Util.GetWorkingDirectory();
            string installed = folder + "installed-midlets.txt";
            string commandsBefore = File.Exists(folder + "midlet-commands.txt") ? File.ReadAllText(folder + "midlet-commands.txt") : "";
            RegistryKey settings = Registry.CurrentUser.CreateSubKey(Util.GetRegistrySubFolderPath());
            // Without InstallStatus the program treats the start as a first one; false tolerates a
            // missing value.
            settings.DeleteValue("InstallStatus", false);
            settings.Close();
            File.Delete(installed);
            File.WriteAllText(folder + "IxbeVioMIDlet.jad", "MIDlet-Name: IxbeVioMIDlet\n");
            File.WriteAllText(folder + "IxbeVioMIDlet.jar", "jar");

            // A first start with no switch installs it as well.
            Process plain = Start("", new StringBuilder());
            try
            {
                Assert.True(WaitFor(() => File.Exists(installed) && File.ReadAllText(installed).Contains(folder + "IxbeVioMIDlet.jad")));
            }
            finally
            {
                Kill(plain);
            }
            // Reset again so the /M start also counts as a first one.
            settings = Registry.CurrentUser.CreateSubKey(Util.GetRegistrySubFolderPath());
            settings.DeleteValue("InstallStatus", false);
            settings.Close();
            File.Delete(installed);

            Process first = Start("/M", new StringBuilder());
            try
            {
                Assert.True(WaitFor(() => File.Exists(installed) && File.ReadAllText(installed).Contains(folder + "IxbeVioMIDlet.jad")));
                Assert.True(File.Exists(folder + "IxbeVioMIDlet.jar"));
            }
            finally
            {
                Kill(first);
            }

            // Only a start that reads InstallStatus as MIDletInstalled cleans up and starts the
            // MIDlet.
            StringBuilder standardError = new StringBuilder();
            Process second = Start("/M", standardError);
            try
            {
                Assert.True(WaitFor(() => !File.Exists(folder + "IxbeVioMIDlet.jad") && !File.Exists(folder + "IxbeVioMIDlet.jar")));
                // The launcher that the second start runs writes on the program's standard error.
                Assert.True(WaitFor(() => Contains(standardError, "device: midlet started IxbeVioMIDlet")));
            }
            finally
            {
                Kill(second);
            }
        }
    }
}
