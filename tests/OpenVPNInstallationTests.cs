/*
 * Runs OpenVPNInstallation.exe under mono against a private registry. MONO_REGISTRY_PATH points at
 * a temp folder in which each key is a directory and a key's values sit in values.xml. Each test
 * copies the programs it needs into the install folder's bin and runs one action with
 * comma-separated arguments. It then checks the printed output, the OpenVPNService.installed file
 * and which key folders remain.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PelvaTec.Tests
{
    /// <summary>
    /// Runs OpenVPNInstallation.exe on a copy of the stand-ins of stubs/bin, with its own registry store.
    /// </summary>
    public class OpenVPNInstallationTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own fresh install, data
        /// and registry folders.
        /// </summary>
        readonly string installFolder = Mono.NewFolder();
        readonly string dataFolder = Mono.NewFolder();
        readonly string registry = Mono.NewFolder();
        readonly string software;
        readonly string wow6432Node;

        public OpenVPNInstallationTests()
        {
            // The key paths are lower-case folder names under the registry folder; the values the
            // tests read are under wow6432node.
            software = Path.Combine(registry, "LocalMachine", "software");
            wow6432Node = Path.Combine(software, "wow6432node");
            Directory.CreateDirectory(wow6432Node);
            Directory.CreateDirectory(Path.Combine(installFolder, "bin"));
        }

        void CopyStandIns(string names)
        {
            // cp -p keeps the execute bit of the copied programs, and names is a space-separated
            // list passed straight to the shell.
            Mono.Shell("cd " + Path.Combine(Mono.Root, "stubs", "bin") + " && cp -p " + names + " " + Path.Combine(installFolder, "bin"));
        }

        void AddStaleKeys()
        {
            // A child key named stale under openvpn in both views shows whether the tool deletes
            // keys that were there before it.
            Directory.CreateDirectory(Path.Combine(software, "openvpn", "stale"));
            Directory.CreateDirectory(Path.Combine(wow6432Node, "openvpn", "stale"));
        }

        string Install(string action)
        {
            // The action and both folders go as one argument, action,installFolder,dataFolder, and
            // the install folder is also the working folder.
            return Mono.Run(Path.Combine(Mono.Root, "bin", "OpenVPNInstallation.exe"), action + "," + installFolder + "," + dataFolder, installFolder, registry);
        }

        bool ServiceInstalled
        {
            get { return File.Exists(Path.Combine(installFolder, "bin", "OpenVPNService.installed")); }
        }

        Dictionary<string, string> OpenVpnValues()
        {
            // Reads the openvpn key's values.xml into a map from value name to text; if the key
            // was never written, the load throws.
            return XDocument.Load(Path.Combine(wow6432Node, "openvpn", "values.xml")).Root.Elements("value")
                .ToDictionary(value => (string)value.Attribute("name"), value => value.Value);
        }

        [Fact]
        public void InstallRunsTheStepsInOrderAndWritesANewKey()
        {
            CopyStandIns("openvpnserv.exe subinacl.exe");
            AddStaleKeys();

            string output = Install("-install");

            // IndexOf gives -1 for a missing line, so the chained check proves that all three
            // lines appear, in this order: not installed, installed, granted.
            int removed = output.IndexOf("OpenVPNService is not installed.");
            int installed = output.IndexOf("OpenVPNService installed.");
            int granted = output.IndexOf("OpenVPNService : everyone=RX granted.");
            Assert.True(removed >= 0 && removed < installed && installed < granted, output);
            Assert.True(ServiceInstalled);
            // The openvpn key in the 64-bit view is gone, while under wow6432node only the stale
            // child is gone and a new key with values exists.
            Assert.False(Directory.Exists(Path.Combine(software, "openvpn")));
            Assert.False(Directory.Exists(Path.Combine(wow6432Node, "openvpn", "stale")));
            // exe_path mixes separators, the install folder followed by /bin\openvpn.exe, so it is
            // written out as expected rather than built with Path.Combine.
            var expected = new Dictionary<string, string>
            {
                { "allow_edit", "1" }, { "allow_password", "1" }, { "config_ext", "ovpn" }, { "log_append", "1" },
                { "priority", "NORMAL_PRIORITY_CLASS" }, { "service_only", "1" },
                { "config_dir", Path.Combine(dataFolder, "config") }, { "log_dir", Path.Combine(dataFolder, "log") },
                { "exe_path", installFolder + "/bin\\openvpn.exe" }
            };
            // Ordering both sides by key makes the check compare the exact set of names and
            // values, whatever order the file uses.
            Assert.Equal(expected.OrderBy(pair => pair.Key), OpenVpnValues().OrderBy(pair => pair.Key));
        }

        [Fact]
        public void UninstallRemovesTheServiceAndBothKeys()
        {
            CopyStandIns("openvpnserv.exe subinacl.exe");
            Install("-install");
            // The stale keys are added after the install, so uninstall has to remove keys it did
            // not write itself.
            AddStaleKeys();

            string output = Install("-uninstall");

            Assert.Contains("OutPut:OpenVPNService removed.", output);
            Assert.False(ServiceInstalled);
            Assert.False(Directory.Exists(Path.Combine(software, "openvpn")));
            Assert.False(Directory.Exists(Path.Combine(wow6432Node, "openvpn")));
        }

        [Fact]
        public void AMissingProgramPrintsItsExceptionAndTheLaterStepsStillRun()
        {
            // Only subinacl.exe is copied, so openvpnserv.exe is missing when the install runs.
            CopyStandIns("subinacl.exe");

            string output = Install("-install");

            // Exactly two output lines start with Exception:, yet the values are still written,
            // which shows that later steps run after a failed one.
            Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("Exception:")));
            Assert.Contains("Error:OpenVPNService : the service does not exist.", output);
            Assert.Equal("ovpn", OpenVpnValues()["config_ext"]);
        }

        [Fact]
        public void AnotherActionChangesNothing()
        {
            CopyStandIns("openvpnserv.exe subinacl.exe");
            Install("-install");
            AddStaleKeys();

            string output = Install("-repair");

            // An unknown action prints only the heading line, and the service file and both stale
            // keys stay.
            Assert.Equal("Installing OpenVPN Service", output.Trim());
            Assert.True(ServiceInstalled);
            Assert.True(Directory.Exists(Path.Combine(software, "openvpn", "stale")));
            Assert.True(Directory.Exists(Path.Combine(wow6432Node, "openvpn", "stale")));
        }
    }
}
