using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace runPelvaTecasAdmin
{
    class Program
    {
        static void Main(string[] args)
        {
            Thread.Sleep(2000);
            // this turns the file:/// URI of the executing Assembly into its local folder
            string exePath = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            // now we just need to find the process executable
            string pelvaTecPath = Path.Combine(exePath, "pelvatec.exe");

            // now we need to start process pelvaTec as admin 
            ProcessStartInfo procStartInfo = new ProcessStartInfo(pelvaTecPath);
            // The runas verb only raises the elevation prompt through the shell, which works here
            // because UseShellExecute defaults to true on .NET Framework.
            procStartInfo.Verb = "runas";
            // If the user declines the prompt, Start throws a Win32Exception with ERROR_CANCELLED
            // (1223), and the launcher just ends.
            try
            {
                Process.Start(procStartInfo); 
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
            }
        }
    }
}
