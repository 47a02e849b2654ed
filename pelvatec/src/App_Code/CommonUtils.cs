using System.Diagnostics;

namespace pelvatec.App_Code
{
    public static class CommonUtils
    {
        /// <summary>
        /// Hands the file to Windows' "print" shell verb, which works because UseShellExecute
        /// defaults to true on .NET Framework.
        /// </summary>
        public static void Print(string path)
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo(path);
            procStartInfo.Verb = "print";
            Process.Start(procStartInfo);
        }
    }
}
