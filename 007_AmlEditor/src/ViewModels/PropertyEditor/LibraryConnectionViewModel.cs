/*
 * Pairs two library nodes with the relation linking them.
 */
namespace Aml.Editor.ViewModels.PropertyEditor;

public record LibraryConnectionViewModel(
    LibraryNodeViewModel Source,
    LibraryNodeViewModel Target,
    LibraryDependencyGraph.RelationViewModel Relation);
