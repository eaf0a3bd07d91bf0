/*
 * Two read-only flags an import source reports: dependencies and schema transformation.
 */
namespace Aml.Editor.ViewModels.EditorViewModels
{
    public interface IImportLibraries
    {
        bool HasDependencies { get; }
        bool NeedsSchemaTransformation { get; }
    }
}
