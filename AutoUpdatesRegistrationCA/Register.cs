/*
 * Builds one product description in the static constructor and uses it to add or remove this
 * product's auto-update registration through the AutoUpdateManager singleton. Each operation first
 * asks whether the product is already registered, so repeating a call changes nothing and still
 * returns true. Exceptions from the manager calls are traced and returned as false.
 */
using System;
using System.IO;
using System.Reflection;
using Sage.Central.AutoUpdateManager;
using System.Globalization;

namespace AutoUpdatesRegistrationCA
{
    static class Register
    {
        private static IEntity _entity;
        /// <summary>
        /// Runs once, before the first call to either method. An exception here reaches the caller
        /// as a TypeInitializationException rather than as false, because it is thrown before the
        /// method's try block is entered.
        /// </summary>
        static Register()
        {
            _entity = new Entity();
            _entity.Command = Command.SetProductDetails;
            _entity.ProductId = "Sage.UK.Central.AutoUpdateClient";
            _entity.Version = GetFileVersion();
            _entity.Culture = CultureInfo.CurrentCulture.ToString();
            _entity.SerialNumber = string.Empty;
            // The arguments are days, hours, minutes and seconds, so the update period is seven
            // days.
            _entity.AutoUpdatePeriod = new TimeSpan(7, 0, 0, 0);
            _entity.KeyFile = GetKeyFileLocation();
            System.Diagnostics.Trace.Write("Entity: " + _entity.ToString());
        }


        internal static bool RegisterAutoUpdates()
        {
            try
            {
                System.Diagnostics.Trace.Write("Register for updates");
            
                // Checking first means a second register call only logs a message. Without the
                // check, the call would go to the manager again.
                bool isRegistered = AutoUpdateManager.Instance.IsRegisteredForAutoUpdates(_entity);
                if (!isRegistered)
                {
                    AutoUpdateManager.Instance.RegisterForAutoUpdates(_entity);
                }
                else
                {
                    System.Diagnostics.Trace.Write("Already registered for updates");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("Failed to register: " + ex.ToString());
                return false;
            }

            System.Diagnostics.Trace.Write("Successfully Registered");
            return true;
        }

        internal static bool UnregisterAutoUpdates()
        {
            try
            {
                System.Diagnostics.Trace.Write("Unregister for updates");
                
                bool isRegistered = AutoUpdateManager.Instance.IsRegisteredForAutoUpdates(_entity);
                if (isRegistered)
                {
                    AutoUpdateManager.Instance.UnregisterForAutoUpdates(_entity);
                }
                else
                {
                    System.Diagnostics.Trace.Write("Already unregistered for updates");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("Failed to Unregister: " + ex.ToString());
                return false;
            }

            System.Diagnostics.Trace.Write("Successfully Unregistered");
            return true;


        }

        private static string GetFileVersion()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(currentAssembly.Location);
            // This reads the file version from the running executable's version resource, not the
            // assembly version.
            return fvi.FileVersion.ToString();
        }

        public static string GetKeyFileLocation()
        {
            // On 64-bit Windows this variable names the 32-bit Common Files folder. When it is
            // unset, the code falls back to the platform's Common Files folder.
            string location = Environment.GetEnvironmentVariable("COMMONPROGRAMFILES(x86)");
            if (string.IsNullOrEmpty(location))
            {
                location = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            }
            return Path.Combine(location, @"Sage\Central\AutoUpdateClient\Sage.Central.AutoUpdateManager.dll");
        }
    }
}
