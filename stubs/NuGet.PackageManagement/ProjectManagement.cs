// Stand-in for NuGet.PackageManagement (namespace NuGet.ProjectManagement), which no registry here serves:
// a plain stand-in of the types that a project context implementation names.

namespace NuGet.ProjectManagement
{
    /// <summary>What a project context is asked to do for.</summary>
    public enum NuGetActionType
    {
    }

    /// <summary>Level of a message a project context logs.</summary>
    public enum MessageLevel
    {
    }

    /// <summary>Answer of a project context to a file conflict.</summary>
    public enum FileConflictAction
    {
        IgnoreAll
    }

    /// <summary>The host's execution context of a project action.</summary>
    public abstract class ExecutionContext
    {
    }

    /// <summary>Hands out the source control manager of a project.</summary>
    public interface ISourceControlManagerProvider
    {
    }

    /// <summary>The context in which packages are installed into a project; nothing here installs packages, so no member is asked for.</summary>
    public interface INuGetProjectContext
    {
    }
}
