/*
 * Adds or removes the program's entry under the Windows Run registry key so it launches at
 * sign-in. The machine-wide hive is chosen for administrators and the current-user hive otherwise.
 * The entry is named by the constant name, and its data is the quoted executable path.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace wpfcoretest
{
    public class StartUpManager
    {
        const string name = "Scorpio Media Server v6";
        public static void AddApplicationToCurrentUserStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // Location names the managed .dll, so the extension is swapped to .exe to name the
                // launcher; the quotes keep a path containing spaces as a single command.
                key.SetValue(name, "\"" + Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe") + "\"");
            }
        }

        public static void AddApplicationToAllUserStartup()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                key.SetValue(name, "\"" + Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe") + "\"");
            }
        }

        public static void RemoveApplicationFromCurrentUserStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // Passing false makes removal a no-op when the value is absent, instead of
                // throwing.
                key.DeleteValue(name, false);
            }
        }

        public static void RemoveApplicationFromAllUserStartup()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                key.DeleteValue(name, false);
            }
        }


        /// <summary>
        /// Checks the current process token for the Administrators role; any failure counts as not
        /// administrator, which selects the current-user hive.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same hive rule as AddInStartUp, so an entry is removed only when the
        /// administrator check gives the same result it gave when the entry was added.
        /// </summary>
        public static void RemoveFromStartUp()
        {
            if (IsUserAdministrator())
            {
                RemoveApplicationFromAllUserStartup();
            }
            else
            {
                RemoveApplicationFromCurrentUserStartup();
            }
        }
        public static void AddInStartUp()
        {
            if (IsUserAdministrator())
            {
                AddApplicationToAllUserStartup();
            }
            else
            {
                AddApplicationToCurrentUserStartup();
            }
        }
    }
}
