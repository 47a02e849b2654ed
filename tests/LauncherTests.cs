/*
 * Checks that runPelvaTecasAdmin.exe starts the pelvatec.exe in its own folder even when it is run
 * from an unrelated working folder.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace PelvaTec.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void StartsThePelvatecBesideItFromAnyWorkingFolder()
        {
            string folder = Mono.NewFolder();
            File.Copy(Path.Combine(Mono.Root, "bin", "runPelvaTecasAdmin.exe"), Path.Combine(folder, "runPelvaTecasAdmin.exe"));
            string pelvatec = Path.Combine(folder, "pelvatec.exe");
            // The written pelvatec.exe is a shell script that creates a file named started next to
            // itself, which shows that it ran.
            File.WriteAllText(pelvatec, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            Mono.Shell("chmod +x " + pelvatec);

            // The working folder and the registry folder are both fresh and empty, so only the
            // launcher's own location can lead it to pelvatec.exe.
            Mono.Run(Path.Combine(folder, "runPelvaTecasAdmin.exe"), "", Mono.NewFolder(), Mono.NewFolder());

            // This polls up to 50 times at 100 ms, about five seconds, because the started program
            // may finish after the launcher has exited.
            for (int wait = 0; wait < 50 && !File.Exists(Path.Combine(folder, "started")); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(folder, "started")));
        }
    }
}
