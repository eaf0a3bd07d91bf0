using System;

namespace Aml.Editor.API.Commanding
{
    /// <summary>
    /// Provides Data for events which can be handled and modified
    /// </summary>
    public class CancellableEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a bool value indicating whether this event should be cancled or not.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
