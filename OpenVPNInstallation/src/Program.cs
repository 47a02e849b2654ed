/*
 * Installs or removes a Windows service and its registry settings, driven by one comma-separated
 * argument whose first element picks the mode. Install mode runs the service executable from the
 * given directory with -remove and then -install, runs an access-control tool to grant rights on
 * the service, and then rewrites a registry key holding config, log and executable paths.
 * Uninstall mode runs -remove and deletes that key. Every external program goes through the same
 * pattern: start with redirected output, drain stdout and stderr on background tasks through
 * ReadStream, wait at most one second, and kill on timeout. Each step sits in its own try block,
 * so its failure is printed or ignored and the next step still runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace OpenVPNInstallation
{
    /// <summary>
    /// Holds only the entry point and the stream-reading helper; the steps share no state beyond
    /// the split argument array.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Expects args[0] to exist. Steps run top to bottom in a fixed order and write progress
        /// and captured output to the console.
        /// </summary>
        static void Main(string[] args)
        {
            string IntName = "PelvaTec";



            // Printed before the mode is checked, so it also appears for -uninstall and for
            // unrecognised modes.
            Console.WriteLine("Installing OpenVPN Service");
            // args[0] holds the mode, the install directory and, for -install, the data directory,
            // separated by commas. Only indexes 0 to 2 are read, so a path containing a comma is
            // cut there: "-install,C:\My,Dir,C:\Data" gives argument[1] = "C:\My".
            string[] argument = args[0].Split(',');
            // Mode matching is exact and case-sensitive. Any value other than -install or
            // -uninstall ends the program after the banner line with no action.
            if (argument[0] == "-install")
            {
                // Removal runs first so the -install call below starts from no registered service.
                // If none exists, the tool's output or an exception is printed and installation
                // continues.
                try
                {//removing Service
                    Console.WriteLine("Removing Old OpenVPN Service...");

                    int ExitCode = -1;

                    // argument[1] is the install directory, and the executable is expected in its
                    // bin subfolder: "-install,C:\App,C:\Data" gives C:\App\bin\openvpnserv.exe.
                    string currentDirectory = argument[1];
                    string serviceExePath = Path.Combine(currentDirectory, @"bin\openvpnserv.exe");


                    string stdOut = string.Empty;
                    string stdError = string.Empty;

                    using (var process = new Process())
                    {
                        // UseShellExecute must be false for the redirect flags below to take
                        // effect. CreateNoWindow keeps the child from opening its own console.
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.FileName = serviceExePath;
                        process.StartInfo.Arguments = @"-remove";

                        process.Start();

                        // Three tasks run at once: one waits up to 1000 ms for exit while the
                        // other two drain stdout and stderr. Draining both pipes concurrently
                        // keeps the child from stalling on a full pipe buffer, which would
                        // otherwise look like a timeout.
                        using (var exitedEvent = Task.Factory.StartNew(() => process.WaitForExit(1000)))
                        using (var readStdOut = Task.Factory.StartNew(ReadStream, process.StandardOutput))
                        using (var readStdErr = Task.Factory.StartNew(ReadStream, process.StandardError))
                        {
                            // Blocks until the wait task finishes. True means the child exited
                            // within the second; false means it was still running after 1000 ms.
                            bool exited = exitedEvent.Result;
                            if (!exited)
                            {
                                // Killing comes before waiting on the readers because they only
                                // return once the child's pipes close. Otherwise the wait could
                                // block for as long as the child keeps running.
                                process.Kill();
                            }
                            Task.WaitAll(readStdOut, readStdErr);
                            if (!exited)
                            {
                                // Thrown only after the readers finish, so the using blocks
                                // dispose completed tasks; disposing an unfinished task would
                                // throw. The outer catch prints this exception and the next step
                                // still runs.
                                throw new TimeoutException("Process wait timeout expired");
                            }

                            ExitCode = process.ExitCode;
                            // Both reader tasks have completed by now because WaitAll returned, so
                            // these Result reads do not block.
                            stdOut = readStdOut.Result;
                            stdError = readStdErr.Result;
                        }
                    }



                    Console.WriteLine("OutPut:" + stdOut);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception:" + ex.ToString());
                }

                // Runs once the removal step's try has finished, whether that step succeeded or
                // failed.
                try
                {//installing Service
                    int ExitCode = -1;
                    Console.WriteLine("Installing New OpenVPN Service...");

                    string currentDirectory = argument[1];
                    string serviceExePath = Path.Combine(currentDirectory, @"bin\openvpnserv.exe");



                    string stdOut = string.Empty;
                    string stdError = string.Empty;

                    using (var process = new Process())
                    {
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.FileName = serviceExePath;
                        // Same start, wait and kill handling as the removal step; only the
                        // argument differs.
                        process.StartInfo.Arguments = @"-install";

                        process.Start();

                        using (var exitedEvent = Task.Factory.StartNew(() => process.WaitForExit(1000)))
                        using (var readStdOut = Task.Factory.StartNew(ReadStream, process.StandardOutput))
                        using (var readStdErr = Task.Factory.StartNew(ReadStream, process.StandardError))
                        {
                            bool exited = exitedEvent.Result;
                            if (!exited)
                            {
                                process.Kill();
                            }
                            Task.WaitAll(readStdOut, readStdErr);
                            if (!exited)
                            {
                                throw new TimeoutException("Process wait timeout expired");
                            }

                            ExitCode = process.ExitCode;
                            stdOut = readStdOut.Result;
                            stdError = readStdErr.Result;
                        }
                    }

                    Console.WriteLine("OutPut:" + stdOut);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception:" + ex.ToString());
                }

                // Runs the access-control tool from the same bin folder after installation. Rights
                // are set on the service by name, so the service must already be registered.
                try
                {//assigning access rights to the Service
                    int ExitCode = -1;

                    string currentDirectory = argument[1];
                    string subinaclExePath = Path.Combine(currentDirectory, @"bin\subinacl.exe");

                    string stdOut = string.Empty;
                    string stdError = string.Empty;

                    // The quoted service name and the grant string are passed to the tool as they
                    // are. They are echoed between dashes so the exact arguments show in the
                    // console.
                    string accessArguments = "/SERVICE \"OpenVPNService\" /GRANT=everyone=RX";
                    Console.WriteLine("-----------------");
                    Console.WriteLine(accessArguments);
                    Console.WriteLine("-----------------");
                    Console.WriteLine("Assigning Access Rights for OpenVPN Service to User:everyone ");

                    using (var process = new Process())
                    {
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.FileName = subinaclExePath;
                        process.StartInfo.Arguments = accessArguments;

                        process.Start();

                        // The same one-second limit applies. If the tool is slower, it is killed
                        // and only the TimeoutException is printed.
                        using (var exitedEvent = Task.Factory.StartNew(() => process.WaitForExit(1000)))
                        using (var readStdOut = Task.Factory.StartNew(ReadStream, process.StandardOutput))
                        using (var readStdErr = Task.Factory.StartNew(ReadStream, process.StandardError))
                        {
                            bool exited = exitedEvent.Result;
                            if (!exited)
                            {
                                process.Kill();
                            }
                            Task.WaitAll(readStdOut, readStdErr);
                            if (!exited)
                            {
                                throw new TimeoutException("Process wait timeout expired");
                            }

                            ExitCode = process.ExitCode;
                            stdOut = readStdOut.Result;
                            stdError = readStdErr.Result;
                        }
                    }

                    Console.WriteLine("OutPut:" + stdOut);
                    // Unlike the two service steps, this one also prints the captured stderr.
                    Console.WriteLine("Error:" + stdError);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception:" + ex.ToString());
                }

                // The 64-bit branch clears the key from both the native SOFTWARE path and the
                // Wow6432Node path, then writes it under Wow6432Node. The 32-bit branch uses
                // SOFTWARE only.
                if (Environment.Is64BitOperatingSystem)
                {
                    try
                    {
                        Console.WriteLine("Creating Registery Keys for OpenVPN.... ");


                        RegistryKey existingKey;
                        RegistryKey defaultRegEntry;
                        // Each deletion sits in its own try with an empty catch, so any failure
                        // while deleting is ignored and the creation below still runs.
                        try
                        {


                            // Opened writable only to test for existence. The delete goes through
                            // the parent key because DeleteSubKeyTree removes a named child of the
                            // key it is called on.
                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                                // DeleteSubKeyTree removes the key with all its subkeys and
                                // values, so no entries from an earlier install survive into the
                                // rewrite.
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            else
                            {
                                Console.WriteLine("Key Dont Exist");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }
                        // Cleared independently of the native key, so either copy is removed even
                        // when the other is absent.
                        try
                        {



                            // On 64-bit Windows, Wow6432Node is where 32-bit programs see
                            // HKLM\SOFTWARE, so a copy there is removed as well.
                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }

                        // argument[2] is the data directory, which only install mode reads:
                        // C:\Data yields config_dir C:\Data\config and log_dir C:\Data\log. If it
                        // is missing, the IndexOutOfRangeException reaches the outer catch after
                        // the old keys were already deleted.
                        string dataDirectory = argument[2];
                        string currentDirectory = argument[1];
                        string configDirectory = Path.Combine(dataDirectory, "config");
                        string openVpnExePath = Path.Combine(currentDirectory, @"bin\openvpn.exe");
                        string logDirectory = Path.Combine(dataDirectory, "log");

                        // The parent is opened writable because CreateSubKey on a read-only key
                        // throws. CreateSubKey opens the child if it still exists instead of
                        // failing.
                        RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                        RegistryKey openVpnKey = parentKey.CreateSubKey("OpenVPN");
                        // Every value is passed as a string, so SetValue stores REG_SZ entries,
                        // and flags such as allow_edit hold the text "1" rather than a number.
                        openVpnKey.SetValue("allow_edit", "1");
                        openVpnKey.SetValue("allow_password", "1");
                        openVpnKey.SetValue("config_dir", configDirectory);
                        openVpnKey.SetValue("config_ext", "ovpn");
                        openVpnKey.SetValue("exe_path", openVpnExePath);
                        openVpnKey.SetValue("log_append", "1");
                        openVpnKey.SetValue("log_dir", logDirectory);
                        openVpnKey.SetValue("priority", "NORMAL_PRIORITY_CLASS");
                        openVpnKey.SetValue("service_only", "1");
                        // The child key is closed before its parent.
                        openVpnKey.Close();
                        parentKey.Close();
                        Console.WriteLine("Key Created");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception:" + ex.ToString());
                    }
                }
                else
                {
                    // Same deletion and creation as the 64-bit branch, but only SOFTWARE\OpenVPN
                    // is cleared and recreated; there is no Wow6432Node step.
                    try
                    {
                        Console.WriteLine("Creating Registery Keys for OpenVPN.... ");


                        RegistryKey existingKey;
                        RegistryKey defaultRegEntry;
                        try
                        {


                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }

                        string dataDirectory = argument[2];
                        string currentDirectory = argument[1];
                        string configDirectory = Path.Combine(dataDirectory, "config");
                        string openVpnExePath = Path.Combine(currentDirectory, @"bin\openvpn.exe");
                        string logDirectory = Path.Combine(dataDirectory, "log");

                        // On this branch the key is written directly under HKLM\SOFTWARE with the
                        // same nine values as the 64-bit branch.
                        RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                        RegistryKey openVpnKey = parentKey.CreateSubKey("OpenVPN");
                        openVpnKey.SetValue("allow_edit", "1");
                        openVpnKey.SetValue("allow_password", "1");
                        openVpnKey.SetValue("config_dir", configDirectory);
                        openVpnKey.SetValue("config_ext", "ovpn");
                        openVpnKey.SetValue("exe_path", openVpnExePath);
                        openVpnKey.SetValue("log_append", "1");
                        openVpnKey.SetValue("log_dir", logDirectory);
                        openVpnKey.SetValue("priority", "NORMAL_PRIORITY_CLASS");
                        openVpnKey.SetValue("service_only", "1");
                        openVpnKey.Close();
                        parentKey.Close();
                        Console.WriteLine("Key Created");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception:" + ex.ToString());
                    }
                }


            }
            else if (argument[0] == "-uninstall")
            {

                // Uninstall runs the same one-second -remove call as install mode. argument[1] is
                // the only path it needs.
                try
                {
                    Console.WriteLine("Removing openVPN Service...");

                    int ExitCode = -1;

                    string currentDirectory = argument[1];
                    string serviceExePath = Path.Combine(currentDirectory, @"bin\openvpnserv.exe");


                    string stdOut = string.Empty;
                    string stdError = string.Empty;

                    using (var process = new Process())
                    {
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.FileName = serviceExePath;
                        process.StartInfo.Arguments = @"-remove";

                        process.Start();

                        using (var exitedEvent = Task.Factory.StartNew(() => process.WaitForExit(1000)))
                        using (var readStdOut = Task.Factory.StartNew(ReadStream, process.StandardOutput))
                        using (var readStdErr = Task.Factory.StartNew(ReadStream, process.StandardError))
                        {
                            bool exited = exitedEvent.Result;
                            if (!exited)
                            {
                                process.Kill();
                            }
                            Task.WaitAll(readStdOut, readStdErr);
                            if (!exited)
                            {
                                throw new TimeoutException("Process wait timeout expired");
                            }

                            ExitCode = process.ExitCode;
                            stdOut = readStdOut.Result;
                            stdError = readStdErr.Result;
                        }
                    }




                    Console.WriteLine("OutPut:" + stdOut);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception:" + ex.ToString());
                }


                // Key removal mirrors the install branches. The outer catch here is empty, so
                // failures in this part print nothing beyond the progress lines.
                if (Environment.Is64BitOperatingSystem)
                {
                    try
                    {
                        Console.WriteLine("Removing openVPN Registery Keys ...");


                        RegistryKey existingKey;
                        RegistryKey defaultRegEntry;
                        // Same independent delete-if-present step as in install mode; a missing
                        // key ends this try without affecting the Wow6432Node step.
                        try
                        {


                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            else
                            {
                                Console.WriteLine("Key Dont Exist");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }
                        // Runs even when the native key was absent, so a lone 32-bit-view copy is
                        // still removed.
                        try
                        {



                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // On 32-bit systems only SOFTWARE\OpenVPN is checked and deleted.
                    try
                    {
                        Console.WriteLine("Removing openVPN Registery Keys ...");


                        RegistryKey existingKey;
                        RegistryKey defaultRegEntry;
                        try
                        {


                            existingKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OpenVPN", true);
                            if (existingKey != null)
                            {
                                Console.WriteLine("Key  Exist");
                                defaultRegEntry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                                defaultRegEntry.DeleteSubKeyTree("OpenVPN");
                                defaultRegEntry.Close();
                                Console.WriteLine("Delete Previous Key");
                            }
                            existingKey.Close();

                        }
                        catch
                        {

                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Takes object because it is passed as the state-taking delegate to Task.Factory.StartNew,
        /// which hands the StreamReader in as state.
        /// </summary>
        static string ReadStream(object streamReader)
        {
            // ReadToEnd blocks until the child closes the pipe, normally when it exits or is
            // killed. It returns an empty string if nothing was written.
            return ((StreamReader)streamReader).ReadToEnd();
        }

    }

}
