/*
 * Supplies a plugin that does no document work itself and whose menu entries stop other plugins.
 * Each of its three commands sends Terminate to active plugins in the shared
 * PluginManagerViewModel.Instance.Plugins list: all of them, only the editing ones, or only the
 * read-only ones. The constructor fills Commands with the three entries. Each entry is bound to a
 * RelayCommand, created once, whose can-execute check asks whether any plugin in that group is
 * active. The host notification methods are empty, so the plugin keeps no document state.
 */
using System.Linq;
using System.Collections.Generic;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;

namespace Aml.Editor.PlugInManager.ViewModels
{
    public class AmlEditorResetPlugin : IAMLEditorPlugin
    {
        List<PluginCommand> _commands;

        #region Commands

        private RelayCommand<object> _terminateAllCommand;
        private RelayCommand<object> _terminateEditingCommand;
        private RelayCommand<object> _terminateReadOnlyCommand;

        #endregion
        public PluginCommand ActivatePlugin => null;
        /// <summary>
        /// The list is created on first read, which is the constructor's AddRange, so the host
        /// always gets the same list holding the three entries.
        /// </summary>
        public List<PluginCommand> Commands => _commands ?? (_commands = new List<PluginCommand>());
        public string DisplayName => "Reset";

        public bool IsActive => true;
        public bool IsAutoActive { get; set; }
        public bool IsReactive => false;

        public bool IsReadonly => false;
        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        /// <value>
        /// The name of the package.
        /// </value>
        public string PackageName => "NoPackage";

        #region ICommand implementations

        /// <summary>
        /// Each command is created once and cached in its field. The PluginCommand entries built in
        /// the constructor and any later binding therefore share one object and its can-execute
        /// check.
        /// </summary>
        public System.Windows.Input.ICommand TerminateAllCommand => _terminateAllCommand ??
                                                      (_terminateAllCommand =
                                                          new RelayCommand<object>(TerminateAllCommandExecute,
                                                              TerminateAllCommandCanExecute));

        public System.Windows.Input.ICommand TerminateEditingCommand => _terminateEditingCommand ??
                                                              (_terminateEditingCommand =
                                                                  new RelayCommand<object>(
                                                                      TerminateEditingCommandExecute,
                                                                      TerminateEditingCommandCanExecute));

        public System.Windows.Input.ICommand TerminateReadOnlyCommand => _terminateReadOnlyCommand ??
                                                                 (_terminateReadOnlyCommand =
                                                                     new RelayCommand<object>(
                                                                         TerminateReadOnlyCommandExecute,
                                                                         TerminateReadOnlyCommandCanExecute));

        #endregion
        public PluginCommand TerminatePlugin => null;

        #region Events

        public event System.EventHandler PluginActivated;
        public event System.EventHandler PluginTerminated;
        #endregion

        public AmlEditorResetPlugin()
        {
            // The host receives the entries in this order: stop all, then editing, then read-only.
            Commands.AddRange(new List<PluginCommand>
            {
                new PluginCommand
                {
                    CommandName = "Stop all",
                    CommandToolTip = "Stop all active PlugIns",
                    Command = TerminateAllCommand
                },
                new PluginCommand
                {
                    CommandName = "Stop all editing  PlugIns",
                    CommandToolTip = "Stop all active editing PlugIns",
                    Command = TerminateEditingCommand
                },
                new PluginCommand
                {
                    CommandName = "Stop all readonly PlugIns",
                    CommandToolTip = "Stop all active readonlyPlugIns",
                    Command = TerminateReadOnlyCommand
                }
            });
        }

        #region Command Implementations

        private bool TerminateAllCommandCanExecute(object parameter)
        {
            // An empty plugin list returns false without evaluating Any. Otherwise the command is
            // enabled only while at least one plugin is active.
            if (PluginManagerViewModel.Instance.Plugins.Count > 0)
                return PluginManagerViewModel.Instance.Plugins.Any(p => p.Plugin.IsActive);
            return false;
        }

        private void TerminateAllCommandExecute(object parameter)
        {
            // The parameter is passed on only if it is a string; anything else, including null,
            // arrives as null. Every active plugin gets Terminate, whatever its read-only flag.
            foreach (var plugin in
                PluginManagerViewModel.Instance.Plugins.Where(p => p.Plugin.IsActive))
                plugin.Plugin.ExecuteCommand(PluginCommandsEnum.Terminate, parameter as string);
        }

        /// <summary>
        /// Editing plugins are those with IsReadonly false. With one active read-only plugin and
        /// one inactive editing plugin, this returns false.
        /// </summary>
        private bool TerminateEditingCommandCanExecute(object parameter)
        {
            if (PluginManagerViewModel.Instance.Plugins.Count > 0)
                return PluginManagerViewModel.Instance.Plugins.Any(p => (!p.Plugin.IsReadonly) && p.Plugin.IsActive);
            return false;
        }

        /// <summary>
        /// Only plugins that are active and not read-only get Terminate, so read-only plugins keep
        /// running.
        /// </summary>
        private void TerminateEditingCommandExecute(object parameter)
        {
            foreach (var plugin in
                PluginManagerViewModel.Instance.Plugins.Where(p => p.Plugin.IsActive && (!p.Plugin.IsReadonly)))
                plugin.Plugin.ExecuteCommand(PluginCommandsEnum.Terminate, parameter as string);
        }

        /// <summary>
        /// The mirror of the editing check: true only if some plugin is both active and read-only.
        /// </summary>
        private bool TerminateReadOnlyCommandCanExecute(object parameter)
        {
            if (PluginManagerViewModel.Instance.Plugins.Count > 0)
                return PluginManagerViewModel.Instance.Plugins.Any(p => p.Plugin.IsActive && p.Plugin.IsReadonly);
            return false;
        }

        private void TerminateReadOnlyCommandExecute(object parameter)
        {
            foreach (var plugin in
                PluginManagerViewModel.Instance.Plugins.Where(p => p.Plugin.IsActive && p.Plugin.IsReadonly))
                plugin.Plugin.ExecuteCommand(PluginCommandsEnum.Terminate, parameter as string);
        }
        #endregion
        #region Methods
        public void ChangeAMLFilePath(string amlFilePath)
        {
        }

        public void ChangeSelectedObject(CAEXBasicObject selectedObject)
        {
        }

        /// <summary>
        /// Nothing happens here, so Terminate sent to this plugin has no effect and IsActive stays
        /// true.
        /// </summary>
        public void ExecuteCommand(PluginCommandsEnum command, string amlFilePath)
        {
            
        }

        public void PublishAutomationMLFileAndObject(string amlFilePath, CAEXBasicObject selectedObject)
        {
        }

       #endregion
    }
}
