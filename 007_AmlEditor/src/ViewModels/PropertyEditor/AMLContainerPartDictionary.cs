using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Represents a strongly typed dictionary containing <see cref="AMLContainerPartEditor"/> items which are used in <see cref="AMLContainerEditor"/>  type properties.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.Dictionary{T,T1}" />
    public class AMLContainerPartDictionary : Dictionary<string, AMLContainerPartEditor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AMLContainerPartDictionary" /> class.
        /// </summary>
        public AMLContainerPartDictionary(AMLContainerEditor editor) 
        {
            AMLContainerEditor = editor;
        }

        /// <summary>
        /// Gets the AML container editor for the dictionary.
        /// </summary>
        /// <value>
        /// The AML container editor for the dictionary.
        /// </value>
        public AMLContainerEditor AMLContainerEditor { get; }

        /// <summary>
        /// Tries to get the container part editor for the specified URI of the part.
        /// </summary>
        /// <param name="key">The part URI.</param>
        /// <param name="editor">The value associated with the specified key.</param>
        /// <remarks>
        /// The supplied key has to be the same as defined in the part URI e.g. escaped.
        /// </remarks>
        public bool TryGetValue(string key, out AMLContainerPartEditor editor)
        {
            // A null key returns false here instead of letting the base dictionary throw.
            if (key == null)
            {
                editor = null;
                return false;
            }

            // Keys are stored as the part URI's original string, which may be escaped, so an
            // escaped lookup is tried first and the unescaped form is the fallback; either
            // spelling of the same part finds the entry.
            return base.TryGetValue(key, out editor) || base.TryGetValue(System.Uri.UnescapeDataString(key), out editor);
        }

        /// <summary>
        /// Adds the required editor item specified by the key and value.
        /// </summary>
        /// <param name="key">The key (relative URI of the package part)</param>
        /// <param name="editor">The value (part editor).</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key" />key is <see langword="null" />.</exception>
        public void Add(string key, AMLContainerPartEditor editor)
        {
            // The indexer is used instead of base.Add, so a duplicate key replaces the existing
            // editor rather than throwing; every add marks the container as modified, even when
            // the same editor is set again.
            this[key] = editor;
            this.AMLContainerEditor.IsModified = true;
        }

        /// <summary>
        /// Adds the container content.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="relation">The relation.</param>
        public void AddContainerContent(AutomationMLContainer container, AutomationMLContainer.RelationshipType relation)
        {
            foreach (PackagePart part in container.GetPartsByRelationShipType(relation))
            {
                // Parts already listed are skipped, so calling this again for the same relation
                // does not rebuild editors or repeat the missing-parts message.
                if (TryGetValue(part.Uri.OriginalString, out _))
                    continue;

                // The related parts are collected for each of the four relation kinds in turn; any
                // relations whose target part is absent are gathered across all four kinds so a
                // single message lists them together.
                AMLContainerPartEditor editor = new(part) { AMLContainerEditor = AMLContainerEditor, RelationsShipType = relation };
                var missingParts = new List<(System.Uri source, System.Uri related)>();
                AddRelatedContent(container, editor, AutomationMLContainer.RelationshipType.Library, ref missingParts);
                AddRelatedContent(container, editor, AutomationMLContainer.RelationshipType.PLCopenXml, ref missingParts);
                AddRelatedContent(container, editor, AutomationMLContainer.RelationshipType.Collada, ref missingParts);
                AddRelatedContent(container, editor, AutomationMLContainer.RelationshipType.AnyContent,  ref missingParts);
                if (missingParts.Count > 0)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("The container contains relations to parts, which are missing in the container");
                    foreach ((System.Uri source, System.Uri related) in missingParts)
                    {
                        message.AppendLine($"Part: {source};  Related part: {related}");
                    }

                    MessageBox.Show(message.ToString(), "AMLEditor", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                // The related content collection is refreshed only after all related editors have
                // been added, so it sees the full set; the main part itself is added last.
                editor.RelatedContent.Update();
                Add(editor.PartURI, editor);
            }
        }

        /// <summary>
        /// Adds the related content.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="relation">The relation.</param>
        /// <param name="missingParts">The missing parts.</param>
        public void AddRelatedContent(AutomationMLContainer container, AMLContainerPartEditor relatedEditor, AutomationMLContainer.RelationshipType relation, ref List<(System.Uri source, System.Uri related)> missingParts)
        {
            // CheckRelatedParts yields triples of source, related and exists; only those whose
            // third item is false are reported as missing.
            List<(System.Uri source, System.Uri related)> missing = container.CheckRelatedParts(relatedEditor.PackagePart, relation)
                .Where(c => !c.Item3).Select(c => (c.Item1, c.Item2)).ToList();
            if (missing.Count > 0) missingParts.AddRange(missing);
            // Each related part becomes an editor linked back to relatedEditor; RelatedContent and
            // RootContent use that link to tell related entries from root entries.
            foreach (PackagePart part in container.GetRelatedParts(relatedEditor.PackagePart, relation))
            {
                AMLContainerPartEditor editor = new(part) { AMLContainerEditor = AMLContainerEditor, RelationsShipType = relation, RelatedPartEditor = relatedEditor };
                Add(editor.PartURI, editor);
            }
        }
        /// <summary>
        /// Returns the Dictionary entries of related content.
        /// </summary>
        /// <param name="relatedEditor">The related editor.</param>
        public IEnumerable<string> RelatedContent(AMLContainerPartEditor relatedEditor)
        {
            // Entries are grouped by relationship type, so the list order follows the enum order
            // of RelationshipType and not the insertion order.
            return this.Where(entry=>entry.Value.RelatedPartEditor == relatedEditor).Select(e=>e.Value).OrderBy(v=>v.RelationsShipType).Select(v=>v.PartURI);
        }

        /// <summary>
        /// Removes the value with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key" />key is <see langword="null" />.</exception>
        public new bool Remove(string key)
        {
            // The container is marked modified only when an entry was actually removed; removing
            // an unknown key leaves the state unchanged.
            bool removed = base.Remove(key);
            if (removed)
                AMLContainerEditor.IsModified = true;
            return removed;
        }

        /// <summary>
        /// Returns the Dictionary entries of the root content.
        /// </summary>
        public IEnumerable<string> RootContent()
        {
            // Root content means entries with no related editor, excluding the Root relationship
            // itself, ordered by relationship type.
            return this.Where(entry => entry.Value.RelatedPartEditor == null &&
                                       entry.Value.RelationsShipType != AutomationMLContainer.RelationshipType.Root).Select(e => e.Value).OrderBy(v => v.RelationsShipType)
                .Select(v => v.PartURI);
        }
    }
}
