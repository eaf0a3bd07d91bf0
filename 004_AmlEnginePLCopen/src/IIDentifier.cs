namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Supports global ids that can be found as an attribute of a PLCopen EN61131-3 
    /// </summary>
    public interface IIDentifier : IPLCopenWrapper
    {
        /// <summary>
        /// Gets or sets the global identifier.
        /// </summary>
        /// <value>
        /// The global identifier.
        /// </value>
        string globalId { get; set; }
    }
}
