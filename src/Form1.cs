using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MSTS_Swap
{
    public class Form1 : Form
    {
        // The main window: lists the user profiles, swaps one into the MSTS folder and ends the run

        // Globals

        public static Boolean skeletonCreated = false; // Flag - true means skeleton folders made, Main opens a new window
        public static Boolean errors = false;          // Flag - true means the run ended on an error
        public static Boolean cancelEnd = false;       // Flag - true means the user pressed Cancel
        public static Boolean normalEnd = false;       // Flag - true means the user pressed OK
        public static Boolean revertFlag = false;      // Flag - true means the window already reverted on a forced close
        static String swapped = null;                  // Profile in place, null when none
        static String swapPath = "";                   // Folder the profile in place went into
        static List<String> applied = new List<String>(); // Relative paths of the files the profile in place wrote

        String dataPath = Program.appPath + "\\MSTS_Swap_Data"; // Data folder beside where the program starts
        String target;                                 // Folder this window swaps into
        internal Label folderLabel = new Label();
        internal ListBox profileList = new ListBox();
        internal Button swapButton, skeletonButton, okButton, cancelButton;

        //**************************************************************************************
        // Build the controls, fill the profile list and show the folder worked on
        //**************************************************************************************

        public Form1()
        {
            Text = Program.progID;
            // skeleton debug mode works on the skeleton folders in place of MSTS
            target = (Program.skeleton == true) ? dataPath + "\\Skeleton" : Program.currentMSTSPath;
            folderLabel.AutoSize = true;
            showFolder();

            // each folder in the data folder is a profile, but for the program's own
            foreach (String dir in Directory.GetDirectories(dataPath))
            {
                String name = Path.GetFileName(dir);
                if (name != "Backup" && name != "Skeleton")
                {
                    profileList.Items.Add(name);
                }
            }

            // controls top to bottom, each button with its action
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(folderLabel);
            panel.Controls.Add(profileList);
            swapButton = addButton(panel, "Swap", swapClick);
            skeletonButton = addButton(panel, "Skeleton", skeletonClick);
            okButton = addButton(panel, "OK", (s, e) => { normalEnd = true; Close(); });
            cancelButton = addButton(panel, "Cancel", (s, e) => { cancelEnd = true; Close(); });
            Controls.Add(panel);
            // check for MSTS once shown, and catch the close box
            Shown += checkMSTS;
            FormClosing += closing;
        } // end Form1

        //**************************************************************************************
        // Add a button to the panel
        //**************************************************************************************

        Button addButton(FlowLayoutPanel panel, String text, EventHandler click)
        {
            Button button = new Button { Text = text };
            button.Click += click;
            panel.Controls.Add(button);
            return (button);
        } // end addButton

        //**************************************************************************************
        // Show the folder worked on and the profile in place
        //**************************************************************************************

        void showFolder()
        {
            folderLabel.Text = ((Program.skeleton == true) ? "Skeleton debug mode: " : "MSTS folder: ") + target
                + ((swapped != null) ? "\nProfile in place: " + swapped : "");
        } // end showFolder

        //**************************************************************************************
        // With no MSTS there is nothing to work on: tell the user and end with errors
        //**************************************************************************************

        void checkMSTS(Object sender, EventArgs e)
        {
            if (Program.noMSTS == true)
            {
                MessageBox.Show("MSTS was not found on this system.\n\nPress <OK> to quit.", Program.progID);
                errors = true;
                Close();
            }
        } // end checkMSTS

        //**************************************************************************************
        // Closed with no end state set (the close box): revert here, so Main does not again
        //**************************************************************************************

        void closing(Object sender, FormClosingEventArgs e)
        {
            if (normalEnd == false && cancelEnd == false && errors == false && skeletonCreated == false)
            {
                revertUtility();
                revertFlag = true;
            }
        } // end closing

        //**************************************************************************************
        // Revert the profile in place, then back up and copy in the selected one
        //**************************************************************************************

        void swapClick(Object sender, EventArgs e)
        {
            if (profileList.SelectedItem == null)
            {
                MessageBox.Show("No profile selected.", Program.progID);  // say so and change nothing
                return;
            }
            try
            {
                revertUtility();                                // the profile in place goes first
                swapped = profileList.SelectedItem.ToString();
                swapPath = target;
                String profile = dataPath + "\\" + swapped;
                foreach (String file in Directory.GetFiles(profile, "*", SearchOption.AllDirectories))
                {
                    String rel = file.Substring(profile.Length);
                    String dest = swapPath + rel;
                    String backup = dataPath + "\\Backup" + rel;
                    if (File.Exists(dest) == true)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(backup));
                        File.Copy(dest, backup, true);                         // back up the original
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(dest)); // folder for a new file
                    }
                    applied.Add(rel);                                          // revertUtility puts it back
                    File.Copy(file, dest, true);                               // profile file over the original
                }
                showFolder();                                   // show the profile now in place
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, Program.progID);    // an I/O failure ends the run with errors
                errors = true;
                Close();
            }
        } // end swapClick

        //**************************************************************************************
        // Make the skeleton: every folder of the MSTS tree, no files; Main then reopens in skeleton mode
        //**************************************************************************************

        void skeletonClick(Object sender, EventArgs e)
        {
            String skeletonPath = dataPath + "\\Skeleton";
            Directory.CreateDirectory(skeletonPath);
            foreach (String dir in Directory.GetDirectories(Program.currentMSTSPath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(skeletonPath + dir.Substring(Program.currentMSTSPath.Length));
            }
            skeletonCreated = true;                             // Main goes around again
            Close();
        } // end skeletonClick

        //**************************************************************************************
        // Put back the files the profile in place changed, in the folder it went into
        //**************************************************************************************

        public static void revertUtility()
        {
            if (swapped != null)
            {
                String backupPath = Program.appPath + "\\MSTS_Swap_Data\\Backup";
                foreach (String rel in applied)
                {
                    // a backed up original goes back, a file the profile added goes
                    if (File.Exists(backupPath + rel) == true)
                    {
                        File.Copy(backupPath + rel, swapPath + rel, true);
                    }
                    else
                    {
                        File.Delete(swapPath + rel);
                    }
                }
                // then Backup goes and the profile is forgotten
                if (Directory.Exists(backupPath) == true)
                {
                    Directory.Delete(backupPath, true);
                }
                applied.Clear();
                swapped = null;
            }
        } // end revertUtility
    } // End of Form1 Class
} // End of NameSpace
