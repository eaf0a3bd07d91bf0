/*
 * Registers the editor as the handler for its document extensions under the current user's
 * Software\Classes. CheckAndCreateRegistryKeys builds the open command from the application base
 * directory and deletes the older ProgID key. It then writes one ProgID per document kind, with
 * each extension pointing at it, and reports the outcome in a message box. Finally it calls
 * SHChangeNotify so the shell reloads its associations. The enums mirror the shell32 event and
 * flag values passed to that call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Aml.Editor.Util
{
    public static class RegistryHandler
    {
        /// <summary>
        /// Native shell notification; the event ID says what changed, and the flags say how the two
        /// item pointers are read.
        /// </summary>
        [DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [Flags]
        private enum HChangeNotifyEventID
        {
            SHCNE_ALLEVENTS = 0x7FFFFFFF,
            SHCNE_ASSOCCHANGED = 0x08000000,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_DRIVEADD = 0x00000100,
            SHCNE_DRIVEADDGUI = 0x00010000,
            SHCNE_DRIVEREMOVED = 0x00000080,
            SHCNE_EXTENDED_EVENT = 0x04000000,
            SHCNE_FREESPACE = 0x00040000,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_NETSHARE = 0x00000200,
            SHCNE_NETUNSHARE = 0x00000400,
            SHCNE_RENAMEFOLDER = 0x00020000,
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_SERVERDISCONNECT = 0x00004000,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEIMAGE = 0x00008000,
        }

        /// <summary>
        /// SHCNF_IDLIST with both item pointers zero is the form used for an association change.
        /// </summary>
        [Flags]
        public enum HChangeNotifyFlags
        {
            SHCNF_DWORD = 0x0003,
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000,
        }

        /// <summary>
        /// silent suppresses only the success box; a failure is always reported.
        /// </summary>
        public static void CheckAndCreateRegistryKeys(bool silent = false)
        {
            var codeBase = new Uri(AppContext.BaseDirectory);
            var path = codeBase.LocalPath;
            string createCommand;
            // A path containing a space must be quoted, or the shell would split the executable
            // path at the space; %1 is replaced with the opened file.
            if (path.Any(c => c == ' '))
            {
                createCommand = "\"" + path + "\\AMLEditor.exe\" \"%1\"";
            }
            else
            {
                createCommand = path + "\\AMLEditor.exe \"%1\"";
            }

            // AppContext.BaseDirectory ends with a directory separator, so none is inserted here;
            // ",0" selects the first icon resource in the executable.
            string appIconPath = path + "AMLEditor.exe,0";
            // Fields map by position to ProgID, friendly name, MIME content type and perceived
            // type in RegisterFileExtensions.
            var docProperties = ("AutomationML.Editor.1", "AutomationML Document", "application/automationml+xml", "Text");
            var zipProperties = ("AutomationML.Editor.2", "AutomationML Container", "application/automationml+zip", "Compressed");

            try
            {
                // The legacy ProgID tree is removed before the new ones are written; removal
                // errors are swallowed inside RemoveOldKeys.
                RemoveOldKeys();

                RegisterFileExtensions(createCommand, new[] { ".aml", ".aml-file" }, Path.Combine(path, "Resources\\AppIcons\\AmlDoc.ico"), docProperties, appIconPath);
                RegisterFileExtensions(createCommand, new[] { ".amlx-file", ".amlx" }, Path.Combine(path, "Resources\\AppIcons\\AmlXDoc.ico"), zipProperties, appIconPath);

                if (!silent)
                {
                    var result = MessageBox.Show("AutomationML Editor successfully created file associations for .aml and .amlx files", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exc)
            {
                // Any exception from the registry writes, or from reading the assembly attributes,
                // ends up here. Execution still continues to the shell notification.
                var result = MessageBox.Show("AutomationML Editor failed to register file associations due to errors " + exc.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Runs after both success and failure, so Explorer refreshes icons and handlers either
            // way.
            SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Writes the open command under Applications\AMLEditor.exe in the current user's classes.
        /// </summary>
        private static void RegisterApplication(string executablePath)
        {
            using (var applicationKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\Applications\\AMLEditor.exe"))
            {
                using (var commandKey = applicationKey.CreateSubKey("shell\\open\\command"))
                {
                    commandKey?.SetValue(null, executablePath);
                }
            }
        }

        /// <summary>
        /// For each extension it writes the ProgID as the default value, sets the content and
        /// perceived types, and lists the ProgID under OpenWithProgids. It then writes the ProgID
        /// key with its description, DefaultIcon, open command and Application details.
        /// </summary>
        private static void RegisterFileExtensions(string executablePath, string[] fileExtensions, string iconFilePath, (string appDescription, string documentDescription, string contentType, string perceivedType) properties, string appIconPath)
        {
            var currentUser = Registry.CurrentUser;
            for (int i = 0; i < fileExtensions.Length; i++)
            {
                using (var fileExtensionKey = currentUser.CreateSubKey("Software\\Classes\\" + fileExtensions[i]))
                {
                    if (fileExtensionKey != null)
                    {
                        fileExtensionKey.SetValue("", properties.appDescription);
                        fileExtensionKey.SetValue("Content Type", properties.contentType);
                        fileExtensionKey.SetValue("PerceivedType", properties.perceivedType);
                        var propertiesKey = fileExtensionKey.CreateSubKey("OpenWithProgids");
                        propertiesKey.SetValue(properties.appDescription, "");
                        // Errors while removing the legacy ProgID entry are ignored, so
                        // registration goes on.
                        try
                        {
                            if (propertiesKey.GetValueNames().Contains("AutomationML.Editor"))
                            {
                                propertiesKey.DeleteValue("AutomationML.Editor");
                            }
                        }
                        catch { }
                    }
                }
            }

            using (var applicationKey = currentUser.CreateSubKey("Software\\Classes\\" + properties.appDescription))
            {
                if (applicationKey != null)
                {
                    applicationKey.SetValue(null, properties.documentDescription);
                    using (var currentIconKey = applicationKey.CreateSubKey("DefaultIcon"))
                    {
                        currentIconKey?.SetValue(null, iconFilePath);
                    }

                    using (var currentCommandKey = applicationKey.CreateSubKey("shell\\open\\command"))
                    {
                        currentCommandKey?.SetValue(null, executablePath);
                    }

                    using (var appKey = applicationKey.CreateSubKey($"Application"))
                    {
                        if (appKey != null)
                        {
                            // If the assembly lacks either attribute, the cast yields null and
                            // reading the property throws, which the caller's catch reports.
                            string appDescription = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute), false)).Description;
                            string companyName = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute), false)).Company;
                            appKey.SetValue("ApplicationCompany", companyName);
                            appKey.SetValue("ApplicationName", "AMLEditor");
                            appKey.SetValue("ApplicationDescription", appDescription);
                            appKey.SetValue("ApplicationIcon", appIconPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The key is opened writable because the subtree is deleted; when Software\Classes cannot
        /// be opened, nothing is done.
        /// </summary>
        private static void RemoveOldKeys()
        {
            using (var applicationKey = Registry.CurrentUser.OpenSubKey("Software\\Classes", true))
            {
                if (applicationKey == null)
                {
                    return;
                }
                try
                {
                    if (applicationKey.GetSubKeyNames().Contains("AutomationML.Editor"))
                    {
                        applicationKey.DeleteSubKeyTree("AutomationML.Editor");
                    }
                }
                catch { }
            }
        }
    }
}
