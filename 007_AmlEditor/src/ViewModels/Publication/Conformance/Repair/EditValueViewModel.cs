/*
 * Backs a single-value edit dialog. WPF validation queries the IDataErrorInfo indexer, which runs
 * the pluggable Validate delegate and exposes its Error message, and the same delegate decides
 * whether OK is enabled.
 */
using System;
using System.ComponentModel;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Views.Dialogs;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair;

public class EditValueViewModel : DialogViewModel, IDataErrorInfo
{
    public string Error { get; set; } = string.Empty;
    public EditValueViewModel()
    {
        // The default validator accepts any value; callers replace Validate with stricter checks
        // such as StringIsNotEmpty.
        Validate = ValidateValue;
        EditValueWith = 150;
    }

    protected virtual bool ValidateValue(string value)
    {
        Error = "";
        return true;
    }

    public bool IsValid { get; protected set; }
    public Func<string, bool> Validate { get; set; }
    public bool StringIsNotEmpty(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            Error = "The value should not be empty.";
            return false;
        }
        Error = null;
        return true;
    }
    public string Label { get; set; }
    private string _value;
    public virtual string Value
    {
        get => _value;
        set => Set(ref _value, value);
    }

    private int _with;
    public int EditValueWith
    {
        get => _with;
        set => Set(ref _with, value);
    }

    public virtual bool IsLibName => false;

    public virtual string this[string columnName]
    {
        get
        {
            if (columnName == "Value")
            {
                // A validator reports failure by returning false after setting Error, and that
                // message is then shown; a null Validate counts as failure. IsValid is only ever
                // set to true here.
                if (Validate?.Invoke(Value) == true)
                {
                    Error = null;
                    IsValid = true;
                    return null;
                }

                return Error;
            }
            else
            {
                Error = null;
                return null;
            }
        }
    }

    /// <summary>
    /// Subclasses may call this implementation
    /// </summary>
    protected override bool OkCommandCanExecute(object parameter)
    {
        // With no Validate delegate the result is false, so OK stays disabled.
        return Validate?.Invoke(Value) == true;
    }
}
