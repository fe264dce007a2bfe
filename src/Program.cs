using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Security.AccessControl;

namespace MSTS_Swap
{
    static class Program
    {

        // MSTS_Swap is a utility for configuring MSTS with different user profiles. Each user profile can have its own customised set of files that are applied to the building blocks of MSTS. Also settings for the user's login and default route. MSTS_Swap is a very large power up for the MSTS Simulator.


        // Globals

        public static RegistryKey mstsKey;  // The Registry MSTS Key including subkeys

        public static String currentMSTSPath; // Current MSTSpath from Registry
        /// <summary>
        /// Taken from the working directory at startup, which differs from the exe folder when
        /// launched via a shortcut with another start-in path.
        /// </summary>
        public static String appPath = Directory.GetCurrentDirectory();      // Path for Application - get current Directory
        public static Boolean noMSTS = false; // Flag - true means no MSTS present on system
        public static Boolean skeleton = false; // Flag - true means skeleton debug mode is active
        public static String regKey = "";  // Extended Registry Key for 32/64 bit systems
        public static String regKey32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft Games\\Train Simulator\\1.0";
        public static String regKey64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Microsoft Games\\Train Simulator\\1.0";
        public static String progID = "MSTS_Swap";

        public static String hKeyLM32 = "HKEY_LOCAL_MACHINE\\SOFTWARE";            // LocalMachine key for 32 bit Windows Systems
        public static String hKeyLM64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node";    // LocalMachine key for 64 bit Windows Systems
        public static String hKeyLM = "";                                                   // LocalMachine key for current operating system



        [STAThread]
        static void Main()
        {
            // Named mutex shared by every copy in the session; only the first caller gets
            // createdNew true, so later copies show the message and exit without touching the
            // registry or data folder.
            var mutex = new Mutex(true, "ProfileSwapSingleInstance", out bool createdNew);

            if (createdNew == false)
            {
                MessageBox.Show("Another instance of this program is already running.\n\nPress <OK> to quit.", progID);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                if (!Directory.Exists(appPath + "\\MSTS_Swap_Data"))
                {
                    Directory.CreateDirectory(appPath + "\\MSTS_Swap_Data"); // Create data folder if needed
                }

                // Must precede the mstsKey check, since checkOS sets mstsKey, regKey and hKeyLM
                // and may turn on skeleton mode.
                checkOS();

                if (mstsKey == null)
                {
                    noMSTS = true;
                }
                else
                {
                    // Assumes the key holds a "Path" value; if it is missing, GetValue returns
                    // null and ToString throws.
                    currentMSTSPath = mstsKey.GetValue("Path").ToString();
                    mstsKey.Close();  // close registry key
                }

                // Main Loop

                do
                {
                    // A skeleton created during the previous form run is consumed here, so the
                    // next form opens in skeleton mode exactly once per creation.
                    if (Form1.skeletonCreated == true)
                    {
                        Form1.skeletonCreated = false;   // reset skeleton Create Flag
                        skeleton = true;                          // whist we process the skeleton profile
                    }

                    // A fresh form per pass, disposed each time; the loop repeats only while the
                    // form sets skeletonCreated before closing.
                    using (Form1 form1 = new Form1())
                    {
                        form1.ShowDialog();
                    }
                } while (Form1.skeletonCreated == true); // if skeleton folders created, go around again

                // Errors take priority over the other end states; when no flag is set, the window
                // was closed some other way.
                if (Form1.errors == true)
                {
                    MessageBox.Show("Run Terminated due to errors - Press <OK> to quit", progID); // Tell/warn user of termination
                }
                else
                {
                    if (Form1.cancelEnd == true)
                    {
                        MessageBox.Show("Run Terminated by user - Press <OK> to quit", progID); // Tell/warn user of termination
                    }
                    else if (Form1.normalEnd == true)
                    {
                        MessageBox.Show("Run Completed successfully - Press <OK> to quit", progID); // Tell/warn user of termination
                    }
                    else
                    {
                        MessageBox.Show("User forced window close - Press <OK> to quit", progID); // Tell/warn user of termination
                    }
                }

                // revertFlag true means the form already reverted on a forced quit, so this
                // cleanup runs only once.
                if (Form1.revertFlag == false)                      // if not force quit from form - before we close main
                {
                    Form1.revertUtility();                                         // then cleanup
                }
                // Without this the mutex could be collected during the long dialog loop, releasing
                // ownership and letting a second copy start.
                GC.KeepAlive(mutex);              // keep the mutex alive until exit
            }
        } // end Main
        //**************************************************************************************
        // find if O/S is 32 or 64-bit, and set registry key for MSTS
        // also test for presence of MSTS running in registry
        //**************************************************************************************

        public static void checkOS()
        {
            String skelt;

            if (Win64Bit() == true)
            {
                // Opened read-only, so no elevation is needed; null means the key is absent.
                mstsKey = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Microsoft Games\\Train Simulator\\1.0", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ReadKey); // 64 bit
                regKey = regKey64;
                hKeyLM = hKeyLM64;
            }
            else
            {
                mstsKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft Games\\Train Simulator\\1.0", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ReadKey); // 32 bit
                regKey = regKey32;
                hKeyLM = hKeyLM32;
            }

            // Can MSTS folder be opened?

            if (mstsKey != null)
            {
                // Reads the value through the key's full name; an absent "MSTS_Swap" value gives
                // the "" default, so skeleton stays false.
                skelt = Registry.GetValue(mstsKey.Name, "MSTS_Swap", "").ToString();

                if (skelt == "Skeleton")
                {
                    skeleton = true;
                }
            }
        } // end checkOS

        //**************************************************************************************
        // To see whether this is a 32-bit or 64-bit process we simply need to check the size of an IntPtr
        // and see whether it is 8-bytes (64-bit) or 4-bytes (32-bit) long.
        //**************************************************************************************

        public static Boolean Win64Bit()
        {
            // IntPtr.Size reports the process bitness, not the OS: a 32-bit build on 64-bit
            // Windows returns 4 and opens the non-Wow6432Node path, which the registry redirects
            // to the same place anyway.
            if (IntPtr.Size == 8)

            { return (true); }

            else

            { return (false); }
        }
    } // End of Program Class
} // End of NameSpace
