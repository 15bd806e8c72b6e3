// Stand-in for the phone's Java VM launcher and the MIDlet it runs, host programs that this
// machine lacks. "-install <jad>" records the JAD as installed (installed-midlets.txt beside the
// launcher); "-run <name>" runs a MIDlet that connects to IxbeVio on 127.0.0.1:1919, records each
// command it reads (midlet-commands.txt) and answers it with a reply computed from that command.
// What it does is also written as "device:" lines on standard error.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace IxbeVio.Stubs
{
    static class JavaLauncher
    {
        private const int MIDLET_LINK_PORT = 1919;

        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "-install")
                return Install(args[1]);
            if (args.Length == 2 && args[0] == "-run")
                return Run(args[1]);
            Console.Error.WriteLine("usage: JavaLauncher -install <jad> | -run <midlet>");
            return 2;
        }

        /// <summary>
        /// Records the JAD in the list of installed MIDlets beside the launcher.
        /// </summary>
        private static int Install(string jad)
        {
            if (!File.Exists(jad))
            {
                Console.Error.WriteLine("device: midlet install failed, no JAD " + jad);
                return 1;
            }
            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installed-midlets.txt");
            File.AppendAllText(list, Path.GetFullPath(jad) + Environment.NewLine);
            Console.Error.WriteLine("device: midlet installed " + jad);
            return 0;
        }

        /// <summary>
        /// Runs the MIDlet until IxbeVio closes the link.
        /// </summary>
        private static int Run(string name)
        {
            Console.Error.WriteLine("device: midlet started " + name);
            try
            {
                using (TcpClient link = new TcpClient("127.0.0.1", MIDLET_LINK_PORT))
                {
                    NetworkStream stream = link.GetStream();
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        string command = Encoding.UTF8.GetString(buffer, 0, read);
                        Console.Error.WriteLine("device: midlet command " + command);
                        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "midlet-commands.txt"), command + Environment.NewLine);
                        byte[] reply = Encoding.UTF8.GetBytes(name + " done: " + command);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("device: midlet " + name + " stopped: " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
