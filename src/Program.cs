/*
 * Stops any running JPEGminiPro processes, runs msiexec on the package named by the first argument
 * with basic UI, waits for it to exit, then starts JPEGminiPro.exe from the folder named by the
 * second argument. The relaunch follows the installer whatever its outcome.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InstallRunnerProc
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both arguments are required; a missing one throws before anything is stopped or
            // installed.
            var msiPath = args[0];
            var installDir = args[1];
            // The quotes keep spaces intact, so C:\a b\x.msi becomes /qb /i "C:\a b\x.msi".
            var installParameters = "/qb /i \"" + msiPath + "\"";

            KillJpegmini();
            ProcessStartInfo procStartInfo = new ProcessStartInfo("msiexec.exe", installParameters);

            Process proc = new Process {StartInfo = procStartInfo};
            proc.Start();
            proc.WaitForExit();

            RelaunchJpegmini(installDir);
        }

        static void KillJpegmini()
        {
            try
            {
                // Any failure, such as a process exiting on its own, is swallowed so the install
                // still goes ahead.
                var processes = Process.GetProcessesByName("JPEGminiPro");
                foreach (var p in processes)
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        static void RelaunchJpegmini(string installDir)
        {
            var jmPath = Path.Combine(installDir, "JPEGminiPro.exe");
            ProcessStartInfo jmStart = new ProcessStartInfo(jmPath) {WorkingDirectory = installDir};

            var currentPath = Environment.GetEnvironmentVariable("PATH");
            // Whole PATH entries are compared, so no longer folder on the path that contains installDir
            // counts as present.
            if (Array.IndexOf(currentPath.Split(Path.PathSeparator), installDir) < 0)
            {
                // The change applies to this process only and is made before the start below, so
                // the launched app inherits it.
                Environment.SetEnvironmentVariable("PATH", currentPath + Path.PathSeparator + installDir);
            }

            new Process { StartInfo = jmStart}.Start();
        }
    }
}
