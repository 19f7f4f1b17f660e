using System;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Reflection;
using Mx5Cpp;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Manager;

namespace GarneRix
{
    /// <summary>
    /// Entry point. It shows the splash screen while the configuration loads,
    /// then gates start-up on the version match.
    /// </summary>
    static class Program
    {
        private static SplashScreen splashForm;

        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        static void Main()
        {
            /**	MAIN (No Parameters)
             *	->	Entry into the Graphical User Interface
             *		On Execution of the GarneRix.exe executable
             *	<-	Passes Wrapped Mx5XmlConfig Object
             *		to the GarneRixForm Constructor Method
             *		and Runs a new form with the parameter
             *		Mx5XmlConfig object as an object attribute
             */

            // Check if there is a duplicate process running
            Process current = Process.GetCurrentProcess();
            // Another process is matched by process name (ignoring case), excluding this one; a
            // process that ends during the scan is left out instead of throwing.
            Process running = Process.GetProcessesByName(current.ProcessName).Where(process => process.Id != current.Id).FirstOrDefault();

            if (running != null)
            {
                Console.WriteLine("Mx5 Application has been running.");
                // The console waits for Enter before the older instance is killed.
                Console.ReadLine();
                running.Kill();
            }

            // Launches splash screen
            // Mono's WinForms draws from one UI thread only, so the splash is shown on this thread
            // while Mx5XmlConfig loads here.
            DoSplash();
            // Generates Configuration Variable
            Mx5XmlConfig XmlConfig = new Mx5XmlConfig();

            // Check if the utility version is the same as the one in configuration file
            string[] configVersion = XmlConfig.GetUtilityVersion().Split(new char[] { '.' });
            string[] assemblyVersion = Assembly.GetEntryAssembly().GetName().Version.ToString().Split(new char[]{'.'});
            if (!(configVersion.Length < 3 || assemblyVersion.Length < 3) &&
                String.Compare(configVersion[0], assemblyVersion[0]) == 0 &&
                String.Compare(configVersion[1], assemblyVersion[1]) == 0)
            {
                // Enables Windows 64-bit and 32-bit Visual Styling for Regular Controls
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Generates Main Form MainForm Visual Layout Logic
                GarneRixForm MainForm = new GarneRixForm(XmlConfig);
                // The splash is closed only after the main form is built, so it covers the form's
                // construction.
                splashForm.Dispose();
                // Maintains the Application Run Sequence with Form
                Application.Run(MainForm);
            }
            else
            {
                MessageBox.Show("The Utility version you have installed does not match the version of the configuration file. This version of the Utility will not run with the current configuration file. Upgrade the Utility to the latest version."
                                 , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On a version mismatch the splash is closed and Main returns without running a
                // form.
                splashForm.Dispose();
            }
        }

        /// <summary>
        /// Shows the splash; Main disposes it once the main form is built.
        /// </summary>
        private static void DoSplash()
        {
            splashForm = new SplashScreen();
            splashForm.Show();
            splashForm.Update();
        }

        private static void Shutdown()
        {
        }
    }
}
