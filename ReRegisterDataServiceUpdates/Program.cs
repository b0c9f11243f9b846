/*
 * Looks up an install folder from an InstallShield uninstall entry in the local-machine registry.
 * If a folder is found, it builds an auto-update entity for the executable in that folder and
 * re-registers it with AutoUpdateManager. Main calls GetInstallLocation first, and an empty or
 * null result skips all update work. An existing registration is removed first, then after a
 * five-second pause the entity is registered if the manager reports it absent.
 */
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using System.Globalization;
using Sage.Central.AutoUpdateManager;
using System.Threading;

namespace ReRegisterDataServiceUpdates {
    class Program {
        static void Main(string[] args) {
            string legacyDataServiceLocation = GetInstallLocation("{26C823F3-0FB6-41B9-913B-CDF5F9527735}");

            if (!string.IsNullOrEmpty(legacyDataServiceLocation)) {
                string legacyDataservice = Path.Combine(legacyDataServiceLocation, "sg50svc.exe");
                string version = "21.0.3.296";
                
                IEntity entity = new Entity();
                entity.Command = Command.KeyAddUpdate;
                entity.ProductId = "Sage.UK.SBD.Accounts.DataService";
                entity.Version = version;
                entity.KeyFile = legacyDataservice;
                entity.Culture = CultureInfo.CurrentCulture.ToString();
                entity.SerialNumber = "";
                // Two days and twelve hours, in the order days, hours, minutes, seconds.
                entity.AutoUpdatePeriod = new TimeSpan(2, 12, 0, 0);

                if (AutoUpdateManager.Instance.IsRegisteredForAutoUpdates(entity))
                {
                    AutoUpdateManager.Instance.UnregisterForAutoUpdates(entity);
                }

                System.Threading.Thread.Sleep(5000);

                // The registration is checked again rather than assumed, so RegisterForAutoUpdates
                // runs only when the manager reports the entity as unregistered.
                if (!AutoUpdateManager.Instance.IsRegisteredForAutoUpdates(entity))
                {
                    AutoUpdateManager.Instance.RegisterForAutoUpdates(entity);
                }
            }
        }

        //get registry information given the guid
        public static string GetInstallLocation(string sGuid) {
            string sInstallLocation = string.Empty;
            string sSubkeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\InstallShield_" + sGuid;

            // OpenSubKey returns null when the key is absent, and using disposes the key when it
            // is found.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sSubkeyName)) {
                if (key != null) {
                    object oInstallLocation = key.GetValue("InstallLocation");

                    if (oInstallLocation != null) {
                        // A non-string value such as a DWORD turns into null here, so the method
                        // can return null, which Main's IsNullOrEmpty check handles.
                        sInstallLocation = oInstallLocation as string;
                    }
                }
            }

            return sInstallLocation;
        }



    }
}
