/*
 * Each test starts the built programs as child mono processes and judges them only by exit code,
 * printed output and the store file afterwards, read in the stub's tab-separated column order. The
 * registry the programs see is faked on disk: a key is a folder holding a values.xml file. xUnit
 * builds a new instance for every test, so each one gets its own random _dir, and Dispose removes
 * it with everything the programs wrote there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs each built program under mono, as its user does, against a registration store and a
    /// registry store of the test's own.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here; it appears only when a test or a program's first write
        /// creates it, which is why Dispose checks that it exists.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string Store { get { return Path.Combine(_dir, "registrations.txt"); } }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        // Runs the program with the command line as typed, so unquoted spaces split arguments.
        private int Run(string program, string arguments, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe") + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The stub's StorePath reads this variable, so the programs write into _dir instead of
            // the machine-wide common application data folder.
            start.EnvironmentVariables["AUTOUPDATEMANAGER_STORE"] = Store;
            // Mono's registry emulation keeps its keys under this folder, so registry reads and
            // writes by the programs stay inside _dir.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a child that fills the pipe buffer
                // cannot block while the test waits for it to exit.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Each registration as its version, key file and period.
        private string[][] Registrations()
        {
            // Columns 2, 3 and 6 are the version, key file and period in the order the stub writes
            // them. A store that was never written counts as no registrations.
            return File.Exists(Store)
                ? File.ReadAllLines(Store).Select(line => line.Split('\t')).Select(f => new[] { f[2], f[3], f[6] }).ToArray()
                : new string[0][];
        }

        [Fact]
        public void AccountsServiceRegistersUnquotedInstallFolderOnce()
        {
            string output;
            string installDir = Path.Combine(_dir, "My");
            // The path "…/My Install" goes unquoted, so the program gets two arguments; the
            // expected key file shows it joins them back with a space. The second run checks that
            // registering again leaves one line, not two.
            Assert.Equal(0, Run("AccountsServiceAutoUpdate", installDir + " Install", out output));
            Assert.Equal(0, Run("AccountsServiceAutoUpdate", installDir + " Install", out output));
            // "2.12:00:00" is how TimeSpan prints two and a half days.
            Assert.Equal(new[] { "23.00.00.00", installDir + " Install/sg50svc_v23.exe", "2.12:00:00" },
                Assert.Single(Registrations()));
        }

        [Fact]
        public void AccountsServiceWithoutInstallFolderPrintsUsage()
        {
            string output;
            // With no arguments the program still exits 0, prints the usage line and registers
            // nothing.
            Assert.Equal(0, Run("AccountsServiceAutoUpdate", "", out output));
            Assert.Equal("Usage: INSTALLDIR", output.Trim());
            Assert.Empty(Registrations());
        }

        [Fact]
        public void RegistrationSwitchesRegisterAndUnregister()
        {
            string output;
            // The quotes make one argument with surrounding spaces and capitals, so the switch
            // must be matched after trimming and without regard to case. "7.00:00:00" is seven
            // days.
            Assert.Equal(0, Run("AutoUpdatesRegistrationCA", "\" /REGISTER \"", out output));
            Assert.Equal("7.00:00:00", Assert.Single(Registrations())[2]);
            Assert.Equal(0, Run("AutoUpdatesRegistrationCA", "/unregister", out output));
            Assert.Empty(Registrations());
            // Unregistering when nothing is registered still succeeds, while an unknown switch or
            // no switch at all gives exit code 1.
            Assert.Equal(0, Run("AutoUpdatesRegistrationCA", "/unregister", out output));
            Assert.Equal(1, Run("AutoUpdatesRegistrationCA", "/bogus", out output));
            Assert.Equal(1, Run("AutoUpdatesRegistrationCA", "", out output));
        }

        [Fact]
        public void RegistrationFailsWhenStoreCannotBeRead()
        {
            string output;
            // A directory at the store path passes the stub's existence check, and reading it as a
            // file then throws, so the program must report failure with 1.
            Directory.CreateDirectory(Store);
            Assert.Equal(1, Run("AutoUpdatesRegistrationCA", "/register", out output));
        }

        [Fact]
        public void ReRegistrationReplacesOlderRegistration()
        {
            string output;
            string installDir = Path.Combine(_dir, "Data Service");
            string key = Path.Combine(_dir, "registry/LocalMachine/software/microsoft/windows/currentversion/uninstall",
                "installshield_{26c823f3-0fb6-41b9-913b-cdf5f9527735}");
            // This folder plays the uninstall key, and its values.xml gives the InstallLocation
            // value that the program reads.
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallLocation\" type=\"string\">" + installDir + "</value></values>");
            // The stored line has the same product id and key file that the program will register,
            // so the stub treats it as the same registration and replaces it.
            File.WriteAllText(Store, "KeyAddUpdate\tSage.UK.SBD.Accounts.DataService\t20.0.0.1\t" + installDir + "/sg50svc.exe\t\t\t1.00:00:00\n");
            Assert.Equal(0, Run("ReRegisterDataServiceUpdates", "", out output));
            // Only one line remains: the version and period are new, and the key file is
            // InstallLocation joined with sg50svc.exe.
            Assert.Equal(new[] { "21.0.3.296", installDir + "/sg50svc.exe", "2.12:00:00" }, Assert.Single(Registrations()));
        }

        [Fact]
        public void ReRegistrationWithoutUninstallKeyRegistersNothing()
        {
            string output;
            // Without the uninstall key the program still exits 0 and leaves the store unwritten.
            Assert.Equal(0, Run("ReRegisterDataServiceUpdates", "", out output));
            Assert.Empty(Registrations());
        }
    }
}
