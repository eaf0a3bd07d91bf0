using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor;

/// <summary>
/// Special <see cref="CAEXCollectionBase{TEditType}"/> for the corresponding <see cref="ValueSequence{TObjectType}"/>.
/// It reflects the value types which can be stored within the <see cref="ValueSequence{TObjectType}"/> (e.g. <see cref="double"/> or <see cref="float"/>) 
/// and displays them as individual <see cref="CAEXValueEditor{TObjectType}"/>. Each <see cref="CAEXValueEditor{TObjectType}"/> corresponds exactly to one 
/// sequence value. The order of the <see cref="CAEXValueEditor{TObjectType}"/> is always the same as in the underlying XDocument.
/// (As opposed as to the <see cref="CAEXValueCollectionEditor"/> which maintains a sorted collection.)
/// Because functionally it is a collection, <see cref="CAEXValueSequenceEditor{TEditType,TObjectType}"/> implements the <see cref="IList"/> interface.
/// </summary>
/// <typeparam name="TEditType">My own type.</typeparam>
/// <typeparam name="TObjectType">Corresponding type of the underlying XML content.</typeparam>
public class CAEXValueSequenceEditor<TEditType, TObjectType> : CAEXCollectionBase<TEditType>, IList where TEditType : CAEXValueEditor, new()
{
    /// <summary>
    /// The underlying <see cref="ValueSequence{TObjectType}"/> instance which this editor is managing.
    /// </summary>
    protected ValueSequence<TObjectType> Sequence;

    /// <summary>
    /// Builds the editor over the given sequence; the item editors in initialList are expected to
    /// wrap elements of that same sequence.
    /// </summary>
    public CAEXValueSequenceEditor(PropertyEditorUpdater updater, ValueSequence<TObjectType> caexValues, IEnumerable<TEditType> initialList)
        : base(updater, initialList)
    {
        Sequence = caexValues;

        // Used when the base collection removes an item: the matching XML element is located by
        // node identity in the sequence and removed.
        RemoveModelElement = item =>
        {
            Sequence.RemoveAt(Sequence.IndexOf(item.Element));
        };

        // Used when the base collection adds an item: a new XML value is appended at the end, so
        // the editor order matches the document order.
        AddModelElement = item =>
        {
            if (item is CAEXValueEditor<TObjectType> cvet)
            {
                cvet.Element = Sequence.Append(cvet.DefaultValue);
                cvet.ValueConverter = Sequence.ValueConverter;
            }
        };
    }

    protected override XElement Owner
    {
        // The owner always comes from the sequence; the base setter is still called but the getter
        // never reads what it stored.
        get => Sequence.Owner;
        set => base.Owner = value;
    }
    protected override bool IsOwnerDefined => Sequence.IsOwnerDefined;

    public override string Name => Sequence.ElementName.LocalName;

    /// <summary>
    /// <see cref="IList.Add"/> implementation. The <see cref="Owner"/> is updated accordingly.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    int IList.Add(object? value)
    {
        // IsUpdating stays true while the sequence and the list are changed together, so change
        // handlers can skip echoing edits back into the XML.
        IsUpdating = true;

        var cvet = (CAEXValueEditor<TObjectType>?)value;
        // Only the first entry of a metadata sequence starts from StandardValue; every other
        // append uses DefaultValue.
        if (Count == 0 && this is CAEXSequenceOfMetaDataEditor)
        {
            if (cvet is not null)
            {
                cvet.Element = Sequence.Append(cvet.StandardValue);
            }
        }
        else
        {
            if (cvet is not null)
            {
                cvet.Element = Sequence.Append(cvet.DefaultValue);
            }
        }

        if (cvet is not null)
        {
            cvet.ValueConverter = Sequence.ValueConverter;
        }

        // The XML element is appended before the editor is added, so the editor already has its
        // Element when observers see the new item.
        base.Add((TEditType)value!);

        if (value is IExpandable expandable)
        {
            expandable.IsExpanded = true;
        }

        IsUpdating = false;
        // Returns the new Count, not the zero-based index of the item, so adding to an empty list
        // returns 1.
        return Count;
    }

    void IList.Remove(object? value)
    {
        IsUpdating = true;

        var item = (TEditType?)value;
        // The XML element is removed before the list item, while item.Element still points to it.
        Sequence.RemoveAt(Sequence.IndexOf(item!.Element));
        base.Remove(item!);

        IsUpdating = false;
    }

    /// <inheritdoc cref="CollectionBase(System.Collections.IEnumerable)"/>    
    public override void UpdateCollection()
    {
        IsUpdating = true;

        //
        // Load the actual CAEXValueSequence containing all elements
        //
        List<XElement> modelElements = Items.Select(e => e.Element).ToList();
        var actualCaexElements = Sequence.ElementAndValues.Select(e => e.Node).ToList();


        //
        // First cursory sync: remove all instances whose XML element no longer exists
        //
        var expiredElements = modelElements.Where(loadedElement => !actualCaexElements.Contains(loadedElement)).ToList();

        // Removes by position in a local copy that shrinks together with the items, so each index
        // still refers to the same element.
        foreach (XElement expiredElement in expiredElements)
        {
            int index = modelElements.IndexOf(expiredElement);
            RemoveAt(index);
            modelElements.RemoveAt(index);
        }

        //
        // Once more load the ElementValuePairs since we removed expired elements and thus have to reload
        //
        modelElements = Items.Select(e => e.Element).ToList();

        // The list contains already the same elements - thus no further update is necessary
        if (modelElements.Count == actualCaexElements.Count)
        {
            // After stale items are dropped, an equal count means every remaining item matches an
            // existing node.
            IsUpdating = false;
            return;
        }

        // Walks the XML order; a missing or mismatched position gets a new editor, so items end in
        // the same order as the XML.
        for (int i = 0; i < actualCaexElements.Count; i++)
        {
            //
            // First just add everything new that isn't existing yet
            //
            if (i > modelElements.Count - 1)
            {
                base.Add(CreateEditor(actualCaexElements[i]));
                // The indexer name "[n]" tells bindings that a new slot is now present.
                OnPropertyChanged(new($"[{Count - 1}]"));
                //
                // We need to load those afterward since only via those the correct ListItem to Insert next to are found
                //
                modelElements = Items.Select(e => e.Element).ToList();
                continue;
            }

            //
            // If the loaded element and the list element at location i are not the same
            //
            if (!modelElements[i].Equals(actualCaexElements[i]))
            {
                // A position whose element differs gets a new editor inserted before it; the
                // existing editor moves one place on and is compared again on the next step.
                base.Insert(i, CreateEditor(actualCaexElements[i]));
                //
                // We need to load those afterward since only via those the correct ListItem to Insert next to are found
                //
                modelElements = Items.Select(e => e.Element).ToList();
            }
        }

        //
        // Last but not least, refresh all items
        //
        IsUpdating = false;
        // IsUpdating is cleared first so the per-item refresh in the base runs normally.
        base.UpdateCollection();
    }

    public override void UpdateItem()
    {
        // Only rebinds the Element of each editor by position; unlike UpdateCollection it never
        // adds or removes items.
        List<XElement> modelElements = Items.Select(e => e.Element).ToList();
        var actualCaexElements = Sequence.ElementAndValues.Select(ev => ev.Node).ToList();

        // The element counts differ - the items cannot be matched one by one
        if (modelElements.Count != actualCaexElements.Count)
        {
            // With unequal counts the items cannot be paired by position, so nothing is changed.
            return;
        }

        for (int i = 0; i < actualCaexElements.Count; i++)
        {
            this[i].Element = actualCaexElements[i];
        }
    }

    protected override void ClearAllCommandExecute(object? parameter)
    {
        IsUpdating = true;
        //
        // Additionally clear all items
        //
        Sequence.Remove();

        // The XML sequence is removed first, then the base clears the item editors.
        base.ClearAllCommandExecute(parameter);
        IsUpdating = false;
    }

    /// <summary>
    /// Method to just create the editor part.
    /// </summary>
    /// <param name="xElement"></param>
    /// <returns></returns>
    protected virtual TEditType CreateEditor(XElement xElement)
    {
        // Each editor made here shares the sequence's converter, so values are read and written
        // the same way as appended ones.
        TEditType @new = new() { Element = xElement };

        if (@new is CAEXValueEditor<TObjectType> cvet)
        {
            cvet.ValueConverter = Sequence.ValueConverter;
        }

        return @new;
    }
}
