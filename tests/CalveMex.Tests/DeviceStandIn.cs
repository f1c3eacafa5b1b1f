using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CalveMex.Tests
{
    /// <summary>
    /// Runs stubs/device.py on a link of its own under /dev and ends it on Dispose.
    /// </summary>
    sealed class DeviceStandIn : IDisposable
    {
        private static int next = 90;
        private Process process;

        public string Link { get; private set; }

        public DeviceStandIn(string options = "")
        {
            Link = "/dev/ttyUSB" + Interlocked.Increment(ref next);
            process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" {1} {2}", Path.Combine(Root, "stubs", "device.py"), Link, options))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints its first line once the link is in place.
            process.StandardOutput.ReadLine();
        }

        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "device.py")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                }
                return dir;
            }
        }

        public void Dispose()
        {
            // SIGTERM lets the stand-in remove its link.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
