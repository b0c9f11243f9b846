using System;
using System.Diagnostics;
using System.Security.Principal;


namespace AutoUpdatesRegistrationCA
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // No switch given counts as failure.
            if (args == null || args.Length < 1)
            {
                return 1;
            }
            System.Diagnostics.Trace.Write("Argument:" + args[0]);

            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal p = new WindowsPrincipal(id);
            // Without administrator rights, relaunches itself elevated with the same switch and
            // passes the child's exit code back as its own; a relaunch that can't start, as when
            // the elevation prompt is declined, returns 1.
            if (!p.IsInRole(WindowsBuiltInRole.Administrator))
            {
                System.Diagnostics.Trace.Write("Run as administrator");
                Process proc = new Process();
                // The runas verb only takes effect through the shell, so UseShellExecute must stay
                // true.
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.Verb = "runas";
                proc.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath; 
                proc.StartInfo.Arguments = args[0];
                proc.EnableRaisingEvents = true;
                try
                {
                    proc.Start();
                    proc.WaitForExit();
                    return proc.ExitCode;
                }
                catch
                {
                    return 1;
                }
            }

            try
            {
                bool result = false;
                // Matching ignores case and surrounding spaces; any other switch leaves result
                // false and returns 1.
                switch (args[0].Trim().ToLower())
                {
                    case "/register":
                        result = Register.RegisterAutoUpdates();
                        break;
                    case "/unregister":
                        result = Register.UnregisterAutoUpdates();
                        break;
                }

                return result ? 0 : 1;
            }
            catch 
            {
                return 1;
            }  
        }
    }
}
