// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Resources.Files
{
    /// <summary>
    /// An application domain of published AML documents, as the domain part of their file names
    /// names it. No caller names a domain, so none is declared.
    /// </summary>
    public enum AMLDomainEnum
    {
    }

    public static class AMLDomainEnumMapping
    {
        /// <summary>
        /// The domain names, joined by ';', that a domain stands for in file names of the given
        /// edition: the domain's own name.
        /// </summary>
        public static string DomainString(AMLDomainEnum domain, string edition) => domain.ToString();
    }
}
