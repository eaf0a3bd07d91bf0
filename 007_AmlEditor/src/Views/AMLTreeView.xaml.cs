/*
 * Binds to an AMLLibraryViewModel taken from the DataContext, and enables the add and delete
 * buttons only while one is present. The static constructor installs one node double-click handler
 * for all instances. For an external interface with a file reference, it looks for the file on
 * disk, first as given and then relative to the open document's folder. Failing that, it copies
 * the file out of the AML container to a temp file and launches it. http references open in the
 * shell, and any other node may enter name editing. The add-element popup passes list selections
 * to the view model's add command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Aml.Editor.Logger;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.ExternalDataEditors;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Toolkit.Operations;
using Aml.Toolkit.View;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.Views;

/// <summary>
///     Interaction logic for AMLTreeview.xaml
/// </summary>
public partial class AMLTreeView : UserControl
{

	private AMLLibraryViewModel _treeViewModel;

	static AMLTreeView()
	{
		// Set once per process; the handler is static and uses no instance's view model.
		AmlNodeHandler.OnNodeDoubleClick = AmlTreeMouseDoubleClick;
	}

	public AMLTreeView()
	{
		InitializeComponent();
		DataContextChanged += ContextChanged;
		// DataContext may still be null here; ContextChanged keeps the field and buttons in step
		// afterwards.
		_treeViewModel = DataContext as AMLLibraryViewModel;
		DeleteSelectionButton.IsEnabled = _treeViewModel != null;
		AddElementButton.IsEnabled = _treeViewModel != null;
	}

	public static bool LoadFromFile(string filename, out string resolvedFileName)
	{
		resolvedFileName = null;
		if (string.IsNullOrEmpty(filename))
		{
			return false;
		}
		resolvedFileName = Path.GetFullPath(filename);
		if (File.Exists(resolvedFileName))
		{
			return true;
		}
		// Leading slashes are stripped so Path.Combine does not treat the path as rooted, e.g.
		// "/docs/a.pdf" with FilePath "C:\x\plant.aml" gives "C:\x\docs\a.pdf".
		string s = filename.TrimStart('/');
		string tmp = Path.GetDirectoryName(MainViewModel.Instance.FilePath) ?? throw new InvalidOperationException();
		resolvedFileName = Path.Combine(tmp, s);
		return File.Exists(resolvedFileName);
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
	}

	private void AddElementButton_Click(object sender, RoutedEventArgs e)
	{

		if (!_treeViewModel.HasMultipleChoice &&
			!(_treeViewModel is AMLAttributeTreeViewModel))
		{
			return;
		}

		AddElementPopup.IsOpen = true;
		// Clearing raises SelectionChanged, which feeds the add command, so acceptance is switched
		// off around the reset.
		_treeViewModel.AcceptSelection(false);
		AddElementBox.SelectedItems.Clear();
		_treeViewModel.AcceptSelection(true);
	}

	private void AddElementBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		_treeViewModel?.AddCAEXObjectCommand.Execute(e);
	}

	private void ListBoxItemKeyUp(object sender, KeyEventArgs e)
	{

		// The popup stays open while either Ctrl key is held, so several elements can be picked in
		// a row.
		if (Keyboard.IsKeyUp(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.RightCtrl))
		{

			AddElementPopup.IsOpen = false;

		}

	}

	private void ListBoxItemMouseUp(object sender, MouseEventArgs e)
	{

		if (Keyboard.IsKeyUp(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.RightCtrl))
		{

			AddElementPopup.IsOpen = false;

		}

	}

	private static bool CheckEditMode(AMLNodeViewModel node)
	{

		// The config value is cast directly, so it must exist and be a bool.
		if ((bool)AMLConfig.Instance.GetPropertyValue("NameEditOnDoubleClick") &&
			node.CAEXObject is CAEXObject
			&& AMLLibraryViewModel.CanEditName(node))
		{
			node.IsInEditMode = true;
			return true;
		}
		return false;

	}

	private static bool AmlTreeMouseDoubleClick(AMLNodeViewModel node)
	{
		try
		{
			// False tells the caller the double-click was not handled.
			if (!node.IsSelected)
			{
				return false;
			}

			if (node.CAEXObject is ExternalInterfaceType interfaceType)
			{
				RefURIAttributeType? uri = interfaceType.RefURIAttribute;

				if (uri == null! || string.IsNullOrEmpty(uri.Value))
				{
					return CheckEditMode(node);
				}
				// File references are tried on disk first, then as a part inside the AML
				// container.
				if (uri.IsFile())
				{
					if (LoadFromFile(uri.FilePath, out string filename))
					{
						return ProgrammLauncher.Launch(filename);
					}

					if (LoadFromContainer(uri.FilePath, out filename))
					{
						return ProgrammLauncher.Launch(filename);
					}
					MessageBox.Show("External Reference to " + uri.FilePath + " could not be resolved",
						"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					// Only absolute URIs starting with "http", which includes https, are handed to
					// the shell.
					if (uri.IsAbsoluteUri()
						&& uri.TheUri.OriginalString.StartsWith("http"))
					{
						return Process.Start(new ProcessStartInfo(uri.Value) { UseShellExecute = true }) != null;
					}
					return CheckEditMode(node);
				}
			}
			else
			{
				return CheckEditMode(node);
			}
		}
#pragma warning disable S2486 // Generic exceptions should not be ignored
		catch (Exception exc)
#pragma warning restore S2486 // Generic exceptions should not be ignored
		{
			// Any failure is logged as critical and the click reported as unhandled.
			LoggerService.GetTextLogger()?
				.WriteLog(LogLevel.Critical, $"Error message: {exc.Message}, Stack: {exc.StackTrace} ");
		}

		return false;
	}

	private void ContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		_treeViewModel = e.NewValue as AMLLibraryViewModel;
		DeleteSelectionButton.IsEnabled = _treeViewModel != null;
		AddElementButton.IsEnabled = _treeViewModel != null;
	}

	private static bool LoadFromContainer(string filename, out string resolvedFileName)
	{
		resolvedFileName = "";
		if (string.IsNullOrEmpty(filename))
		{
			return false;
		}

		// Package part names are rooted, so a leading slash is added when missing.
		if (filename[0] != '/')
		{
			filename = "/" + filename;
		}
		if (!ExternalDataWithMimeTypeEditorViewModel.IsPartInAMLContainer(filename, null, out PackagePart? filePart))
		{
			return false;
		}
		using (Stream filestream = filePart.GetStream())
		{
			// The random temp name keeps the original extension so the launcher can choose a
			// program by type, e.g. "/lib/manual.pdf" becomes something like "%TEMP%\tmpAB12.pdf".
			resolvedFileName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + Path.GetExtension(filename));
			using (FileStream fileStream = File.OpenWrite(resolvedFileName))
			{
				filestream.CopyTo(fileStream);
				return true;
			}
		}
	}
}
