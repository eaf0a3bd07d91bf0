// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its link colours.
using System.Collections.Generic;

namespace Aml.Toolkit.ViewModel.Graph
{
    /// <summary>
    /// The colours of the lines of internal links: each kind of connection (an interface class)
    /// gets the next colour of a palette and keeps it.
    /// </summary>
    public static class IlGraph
    {
        private static readonly string[] Palette =
        {
            "#FF1F77B4", "#FFFF7F0E", "#FF2CA02C", "#FFD62728", "#FF9467BD",
            "#FF8C564B", "#FFE377C2", "#FF7F7F7F", "#FFBCBD22", "#FF17BECF",
        };

        private static readonly Dictionary<string, string> Colours = new();

        /// <summary>
        /// The colour (as "#AARRGGBB") of the connection; true when the connection already had one.
        /// An empty connection name forgets the colours given so far, as for a new document.
        /// </summary>
        public static bool GetBrushForConnection(string connection, out string brush)
        {
            lock (Colours)
            {
                if (string.IsNullOrEmpty(connection))
                {
                    Colours.Clear();
                    brush = null;
                    return false;
                }

                if (Colours.TryGetValue(connection, out brush))
                {
                    return true;
                }

                brush = Palette[Colours.Count % Palette.Length];
                Colours.Add(connection, brush);
                return false;
            }
        }
    }
}
