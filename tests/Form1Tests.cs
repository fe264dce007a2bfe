using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MSTS_Swap.Tests
{
    public class Form1Tests
    {
        String mstsPath;        // temporary MSTS folder
        String dataPath;        // temporary data folder

        // A fresh run: MSTS holding GLOBAL\a.txt, and a profile Winter that replaces it and adds new.txt
        public Form1Tests()
        {
            Program.appPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            mstsPath = Program.appPath + "/MSTS";
            dataPath = Program.appPath + "/MSTS_Swap_Data";
            Program.currentMSTSPath = mstsPath;
            Program.skeleton = false;
            Form1.skeletonCreated = Form1.errors = Form1.cancelEnd = Form1.normalEnd = Form1.revertFlag = false;
            write(mstsPath + "/GLOBAL/a.txt", "orig");
            write(dataPath + "/Winter/GLOBAL/a.txt", "winter");
            write(dataPath + "/Winter/GLOBAL/new.txt", "new");
        } // end Form1Tests

        // Write a file, making its folder
        static void write(String file, String text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        } // end write

        // Open a window as Main does, but not modal
        static Form1 shown()
        {
            Form1 form = new Form1();
            form.Show();
            return (form);
        } // end shown

        // Select a profile, press Swap, then OK
        static void swap(String profile)
        {
            Form1 form = shown();
            form.profileList.SelectedItem = profile;
            form.swapButton.PerformClick();
            form.okButton.PerformClick();
        } // end swap

        // checkOS: no key gives a null mstsKey; the key with MSTS_Swap = Skeleton turns skeleton mode on
        [Fact]
        public void CheckOSFindsTheKeyAndSkeletonMode()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Program.appPath + "/registry");
            Program.checkOS();
            Assert.Null(Program.mstsKey);
            Registry.SetValue(Program.regKey64, "Path", mstsPath);
            Registry.SetValue(Program.regKey64, "MSTS_Swap", "Skeleton");
            Program.checkOS();
            Assert.Equal(mstsPath, Program.mstsKey.GetValue("Path"));
            Assert.Throws<UnauthorizedAccessException>(() => Program.mstsKey.SetValue("Path", "")); // read-only: no elevation needed
            Assert.True(Program.skeleton);
        } // end CheckOSFindsTheKeyAndSkeletonMode

        // Cancel, OK and the close box each set their end state; the close box reverts at once
        [Fact]
        public void EndStates()
        {
            shown().cancelButton.PerformClick();
            Assert.True(Form1.cancelEnd);
            Form1.cancelEnd = false;
            swap("Winter");
            Assert.True(Form1.normalEnd && Form1.revertFlag == false);
            Form1.normalEnd = false;
            shown().Close();
            Assert.True(Form1.revertFlag);
            Assert.Equal("orig", File.ReadAllText(mstsPath + "/GLOBAL/a.txt"));
        } // end EndStates

        // Swap backs up and replaces, reverts the profile in place first; revertUtility restores
        [Fact]
        public void SwapRevertsTheProfileInPlaceAndRevertUtilityRestores()
        {
            write(dataPath + "/Summer/GLOBAL/a.txt", "summer");
            swap("Winter");
            Assert.Equal("winter", File.ReadAllText(mstsPath + "/GLOBAL/a.txt"));
            Assert.True(File.Exists(mstsPath + "/GLOBAL/new.txt"));
            swap("Summer");
            Assert.Equal("summer", File.ReadAllText(mstsPath + "/GLOBAL/a.txt"));
            Assert.False(File.Exists(mstsPath + "/GLOBAL/new.txt"));
            Form1.revertUtility();
            Assert.Equal("orig", File.ReadAllText(mstsPath + "/GLOBAL/a.txt"));
            Assert.False(Directory.Exists(dataPath + "/Backup"));
        } // end SwapRevertsTheProfileInPlaceAndRevertUtilityRestores

        // Skeleton copies the folder tree; skeleton mode swaps into it, not into MSTS
        [Fact]
        public void SkeletonIsMadeAndSwappedIntoInPlaceOfMSTS()
        {
            shown().skeletonButton.PerformClick();
            Assert.True(Form1.skeletonCreated);
            Assert.True(Directory.Exists(dataPath + "/Skeleton/GLOBAL"));
            Assert.Empty(Directory.GetFiles(dataPath + "/Skeleton", "*", SearchOption.AllDirectories));
            Program.skeleton = true;
            Assert.Equal(1, shown().profileList.Items.Count);  // Skeleton is no profile
            swap("Winter");
            Assert.Equal("winter", File.ReadAllText(dataPath + "/Skeleton/GLOBAL/a.txt"));
            Assert.Equal("orig", File.ReadAllText(mstsPath + "/GLOBAL/a.txt"));
            Form1.revertUtility();
            Assert.False(File.Exists(dataPath + "/Skeleton/GLOBAL/a.txt"));
        } // end SkeletonIsMadeAndSwappedIntoInPlaceOfMSTS
    }
}
