using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;

namespace Aml.Editor.PlugInManager.Tests;

/// <summary>
/// A plug-in for the tests of the plug-in manager: its build output, shared assemblies included, is a plug-in folder.
/// </summary>
public class TestPlugin : IAMLEditorPlugin
{
    public string DisplayName => "Test plug-in";
    public bool IsActive => false;
    public bool IsAutoActive { get; set; }
    public bool IsReactive => false;
    public bool IsReadonly => true;
    public PluginCommand TerminatePlugin => null;
    public event EventHandler PluginActivated;
    public event EventHandler PluginTerminated;
    public void ChangeAMLFilePath(string amlFilePath) { }
    public void ChangeSelectedObject(CAEXBasicObject selectedObject) { }
    public void ExecuteCommand(PluginCommandsEnum command, string amlFilePath) { }
    public void PublishAutomationMLFileAndObject(string amlFilePath, CAEXBasicObject selectedObject = null) { }
}
