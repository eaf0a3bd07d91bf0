using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Aml.Editor.Util
{
    /// <summary>
    /// Opens a file with the program that the system associates with its kind.
    /// </summary>
    internal static class ProgrammLauncher
    {
        /// <summary>
        /// Starts the program for the file; false when the file is missing or no program could be
        /// started for it.
        /// </summary>
        internal static bool Launch(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return false;
            try
            {
                return Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true }) != null;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
