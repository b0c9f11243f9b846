using System;
using System.IO;
using System.Globalization;

using Sage.Central.AutoUpdateManager;

namespace AccountsServiceAutoUpdate
{
    /// <summary>
    /// Console tool that registers the accounts data service with the auto update manager, keyed on
    /// the executable under the given install folder.
    /// </summary>
    class RegisterEntityWithAUM
    {
        static void Main(string[] args)
        {
            // Argument must be a single INSTALLDIR folder
            if (args.Length < 1)
            {
                // Exits with code 0 even on missing input.
                Console.WriteLine("Usage: INSTALLDIR"); 
                return;
            }

            // ------------------------------------------------
            // INSTALLDIR is a single arg with spaces
            // ------------------------------------------------
            string installPath = string.Empty;
            int nArgs = 0;
            // An unquoted path containing spaces arrives split into several args, so they are
            // rejoined with single spaces. Runs of spaces or tabs collapse to one space.
            foreach (string arg in args)
            {
                if (nArgs > 0)  // Add back the space that joined the args
                {
                    installPath += " ";
                }
                installPath += arg;
                nArgs++;
            }

            // Remove bad path characters that are part of the command string
            installPath = installPath.TrimEnd(Path.GetInvalidPathChars()); 

            // AUM requires the full path to the KEYFILE
            installPath = Path.Combine(Path.GetFullPath(installPath), "sg50svc_v23.exe");

            // -------------------------------------------------
            // Register Files
            // -------------------------------------------------
            string sAccountsServiceVersion = "23.00.00.00"; // Same as AUM manifest <version>23.00.00.00</version>

            // Registration uses the fixed version and an empty serial number. The culture is the
            // current one of the machine running the installer.
            IEntity entity = new Entity
            {
                Command = Command.RegisterSage50ServiceFamily,
                ProductId = "Sage.UK.SBD.Accounts.DataService",
                Version = sAccountsServiceVersion,
                KeyFile = installPath,
                Culture = CultureInfo.CurrentCulture.ToString(),
                SerialNumber = "",
                AutoUpdatePeriod = new TimeSpan(2, 12, 00, 00) // 2 days, 12 hours
            };

            // Register only if not previously registered
            if (AutoUpdateManager.Instance.IsRegisteredForAutoUpdates(entity) == false)
            {
                // A second run finds the entity already registered and does nothing.
                AutoUpdateManager.Instance.RegisterForAutoUpdates(entity);
            }
        }
    }
}
