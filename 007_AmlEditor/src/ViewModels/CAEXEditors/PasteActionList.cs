using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;
using System;
using System.Collections.Generic;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Descriptes a paste action
    /// </summary>
    public class PasteAction
    {
        /// <summary>
        /// The action performed. This delegate receives three paramenter: 1. the <see cref="CAEXWrapper"/>
        /// that must be put after Paste, 2. the <see cref="AMLNodeViewModel"/> that must show the tree
        /// update after pasting and 3. the <see cref="PasteAction"/> that this action is contained.
        /// This is neccessary for processing the <see cref="Option"/>.
        /// </summary>
        public Action<CAEXWrapper, AMLNodeViewModel, PasteAction> Paste { get; set; }
        /// <summary>
        /// The option connected with this paste action.
        /// </summary>
        public PasteOptionViewModel Option { get; set; }
        /// <summary>
        /// Returns a copy of this paste action, with a new, but identical, option.
        /// </summary>
        /// <returns></returns>
        public PasteAction Copy()
        {
            // The option gets a new copy while the delegate is shared, so a change to the copy's
            // option does not affect the original.
            return new PasteAction() { Option = Option.Copy(), Paste = Paste };
        }
        /// <summary>
        /// Executes the action of this PasteAction
        /// </summary>
        /// <param name="caex">The element that should be included in the tree</param>
        /// <param name="node">The node for which the paste is intended.</param>
        public void Execute(CAEXWrapper caex, AMLNodeViewModel node)
        {
            // The action passes itself to the delegate so the delegate can read its Option.
            this.Paste(caex, node, this);
        }
    }

    /// <summary>
    /// A list of paste actions together with the one used as the default.
    /// </summary>
    public class PasteActionList : List<PasteAction>
    {
       
        /// <summary>
        /// Descibes the default action. This can be the last action within this class (<see cref="PasteActionList.PasteActionList(IEnumerable{PasteAction}, int)"/>).
        /// </summary>
        internal PasteAction DefaultAction { get;  set; }
        public PasteActionList(PasteAction defaultAction)
        {
            DefaultAction = defaultAction;
        }
        public PasteActionList(IEnumerable<PasteAction> actions, int defaultAction = 0) : base(actions) 
        {       
            // If the index is out of range, no default is set and DefaultAction stays null. For
            // example, with 3 actions an index of 3 gives no default.
            if (this.Count > defaultAction)
            {
                DefaultAction = this[defaultAction];
            }
        }
    }
}
