using System.Collections.Generic;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Describes a sequence of AttachedPLCopenObject  
    /// </summary>
    public interface IPLCopenSequence
    {
        /// <summary>
        /// Like First, a wrapper for the final element of the sequence.
        /// </summary>
        IPLCopenWrapper First { get; }
        IPLCopenWrapper Last { get; }
        /// <summary>
        /// Selects an element by the value of one of its attributes, passed as a name and value
        /// pair.
        /// </summary>
        IPLCopenWrapper this[(string attribute, string value) attributeValuePair] { get; }
        /// <summary>
        /// Index based access; the setter allows replacing the element at that position.
        /// </summary>
        IPLCopenWrapper this[int i] { get; set; }
        IPLCopenWrapper At(int index);

        /// <summary>
        /// Returns an enumerator that iterates through the collection.  
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
        IEnumerator<IPLCopenWrapper> GetEnumerator();

        /// <summary>
        /// Position of the given wrapper in the sequence.
        /// </summary>
        int IndexOf(IPLCopenWrapper caexObject);
    }
}
