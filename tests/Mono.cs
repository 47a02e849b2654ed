using System;
using System.Diagnostics;
using System.IO;

namespace PelvaTec.Tests
{
    /// <summary>
    /// Starts a built program of bin/ at the root under mono, with the environment the README gives.
    /// </summary>
    static class Mono
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "PelvaTec.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelvatec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs a command of /bin/sh, such as the chmod or cp -p that keeps a stand-in runnable.
        /// </summary>
        public static void Shell(string command)
        {
            Process.Start(new ProcessStartInfo("/bin/sh", "-c '" + command + "'") { UseShellExecute = false }).WaitForExit();
        }

        public static string Run(string exePath, string arguments, string workingFolder, string registryFolder)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + exePath + "\" \"" + arguments + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingFolder
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryFolder;
            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
