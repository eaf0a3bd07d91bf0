namespace Aml.Editor.API
{
    /// <summary>
    /// Represents the command type.
    /// </summary>
    public enum AMLEditorCommandType
    {
        /// <summary>
        /// Opens an AutomationML file.
        /// </summary>        
        OpenDocument = 1,

        /// <summary>
        /// Closes the active document.
        /// </summary>
        CloseDocument = 2,

        /// <summary>
        /// Expands an object by path.
        /// </summary>
        ExpandByPath = 3,

        /// <summary>
        /// Expands an object by ID.
        /// </summary>        
        ExpandByID = 4,

        /// <summary>
        /// Selects an object by ID.
        /// </summary>        
        SelectByID = 5,

        /// <summary>
        /// Selects an object by path.
        /// </summary>
        SelectByPath = 6,

        /// <summary>
        /// Edits a given CAEX document in the current editor.
        /// </summary>        
        EditDocument = 7
    }
}
