/*
 * Replaces an installed editor with a new MSI package and then reopens it. Main takes the
 * installer path as its first argument and an optional document as its second. It waits until no
 * AMLEditor process is left, then reads the product's uninstall entry from the 64-bit registry
 * view, falling back to the 32-bit one. Install uses that uninstall command to remove the old
 * version before running the new package. Afterwards the registry is read again for the fresh
 * install location, and Launch starts the editor there with the document.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Linq;
using System.Threading;

namespace Aml.Editor.Updater
{
    class Program
    {   
        static void Main(string[] args)
        {
            // Without an installer path there is nothing to do, so the process exits silently.
            if (args.Length < 1)
                return;

            // Polls every 50 ms until no process of that name exists, so the install never starts
            // while any editor instance is still running.
            while (Process.GetProcessesByName("AMLEditor").Any())
            {
                Console.WriteLine("waiting for the editor to close. ");
                Thread.Sleep(50);
            }  

            // Both conditions must hold: a missing file, or an extension other than exactly
            // ".msi", ends the run. The comparison is case-sensitive, so ".MSI" also fails.
            bool installerExists = (Path.GetExtension(args[0]) == ".msi" && File.Exists(args[0]));
            if (installerExists)
            {
                string? version;
                string? uninstall;
                string? directory;

                // The 64-bit view is tried first, and the 32-bit view is read only when it has no
                // matching entry.
                bool res = IsProgramInstalled("QuaviFen Editor", RegistryView.Registry64, out version, out directory, out uninstall);
                if (!res)
                {
                    res = IsProgramInstalled("QuaviFen Editor", RegistryView.Registry32, out directory, out version, out uninstall);
                }
                
                // When neither view lists the product, null is passed and Install skips the
                // uninstall step.
                Install(args[0], res ? uninstall : null);
            }
            else
            {
                Console.WriteLine("Installerfile not found at " + args[0] + ".");
                // ReadLine keeps the console open until Enter is pressed, so the message can be
                // read.
                Console.ReadLine();
                return;
            }

            // get installation folder of new version from registry.
            if (IsProgramInstalled("QuaviFen Editor", RegistryView.Registry64, out _, out string? instDir, out _) ||
                IsProgramInstalled("QuaviFen Editor", RegistryView.Registry32, out _, out instDir, out _))
            {
                // The registry entry can exist without an InstallLocation value; in that case the
                // editor cannot be located and nothing is launched.
                if (string.IsNullOrEmpty(instDir) || !Directory.Exists(instDir))
                {
                    Console.WriteLine("Updated version installation success.");
                    Console.WriteLine("QuaviFen editor executable not found. ");
                    return;
                }

                string editorExe = Path.Combine(instDir, "AMLEditor.exe");
                if (!File.Exists(editorExe))
                {
                    Console.WriteLine("QuaviFen editor executable not found. ");
                    Console.ReadLine();
                    return;
                }

                Console.WriteLine("QuaviFen editor started. ");
                // A second argument, if present, is passed on as the document to reopen.
                Launch(editorExe, args.Length > 1 ? args[1] : null);
            }
            else
            {
                Console.WriteLine("QuaviFen editor executable not found. ");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Scans the Uninstall key of the given registry view for a subkey whose DisplayName equals
        /// the name exactly. The match is ordinal and case-sensitive, and only a string value can
        /// match. The first match fills version, location and uninstall command and returns true;
        /// values that are missing or not strings come back as null. With no match, or no Uninstall
        /// key at all, every out value is null and the result is false.
        /// </summary>
        static bool IsProgramInstalled(string programDisplayName, RegistryView regView, out string? version, out string? location, out string? uninstall)
        {
            version = null;
            location = null;
            uninstall = null;
            RegistryKey? localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView);

            using RegistryKey? uninstalls = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            if (uninstalls is null)
                return false;

            foreach (string subKeyName in uninstalls.GetSubKeyNames())
            {
                using RegistryKey? subDir = uninstalls.OpenSubKey(subKeyName);
                // Subkeys that cannot be opened are skipped rather than ending the scan.
                if (subDir is null)
                    continue;

                var displayName = subDir.GetValue("DisplayName");
                var publisher = subDir.GetValue("Publisher");

                if (object.Equals(displayName, programDisplayName))
                {
                    version = subDir.GetValue("DisplayVersion") as string;
                    location = subDir.GetValue("InstallLocation") as string; 
                    uninstall = subDir.GetValue("UninstallString") as string;
                    return true;
                }              
            }

            return false;
        }

        /// <summary>
        /// Runs in two phases, each waiting for its process to exit before going on: an optional
        /// uninstall of the previous version, then the new installer.
        /// </summary>
        static void Install(string installerFile, string? unistaller)
        {
            // Unistall previous version
            if (!string.IsNullOrEmpty(unistaller))
            {
                Console.WriteLine("Previous version uninstallation started");
                using Process? app = new Process();
                app.StartInfo.FileName = "MsiExec.exe";
                // Drops the first twelve characters of the stored uninstall command and turns its
                // /I switch into /X, so MsiExec is asked to remove rather than install. A string
                // shorter than twelve characters makes Substring throw.
                app.StartInfo.Arguments = unistaller.Substring(12, unistaller.Length - 12).Replace("/I", "/X");
                app.StartInfo.ErrorDialog = true;
                app.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                app.Start();
                app.WaitForExit();

                // If the product is still registered after MsiExec exits, the uninstall counts as
                // not done and the new version is not installed.
                if (IsProgramInstalled("QuaviFen Editor", RegistryView.Registry64, out _, out _, out _) ||
                    IsProgramInstalled("QuaviFen Editor", RegistryView.Registry32, out _, out _, out _))
                {
                    Console.WriteLine("Previous version uninstallation aborted");
                    return;
                }
            }
            
            Console.WriteLine("Updated version installation started");
            using Process? instApp = new Process();
            instApp.StartInfo.FileName = installerFile;
            // Shell execution is what lets a .msi file be started through its file association.
            instApp.StartInfo.UseShellExecute = true;
            instApp.StartInfo.ErrorDialog = true;
            instApp.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            instApp.Start();
            instApp.WaitForExit();
        }

        /// <summary>
        /// Starts the editor without waiting for it. The document path is quoted so a path with
        /// spaces arrives as one argument; with no document, no arguments are passed.
        /// </summary>
        static void Launch(string EditorExecutable, string? lastDocument)
        {
            using Process? editor = new Process();
            editor.StartInfo.FileName = EditorExecutable;
            editor.StartInfo.Arguments = lastDocument is null ? null : $"\"{lastDocument}\"";
            editor.StartInfo.ErrorDialog = true;
            editor.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            editor.Start();
        }
    }
}
