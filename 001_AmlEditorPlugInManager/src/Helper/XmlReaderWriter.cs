using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Aml.Editor.PlugInManager.Helper
{
    /// <summary>
    /// Reads and writes data contracts as XML files.
    /// </summary>
    public static class XmlReaderWriter
    {
        /// <summary>
        /// Reads the object from the file; null when the file is missing or holds no such object.
        /// </summary>
        public static T ReadObject<T>(string fileName) where T : class
        {
            try
            {
                using var reader = XmlReader.Create(fileName);
                return new DataContractSerializer(typeof(T)).ReadObject(reader) as T;
            }
            catch (Exception e) when (e is IOException or SerializationException or XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the object to the file, replacing what it held, in UTF-8 without byte order mark.
        /// </summary>
        public static void WriteObject<T>(string fileName, T data)
        {
            using var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
            new DataContractSerializer(typeof(T)).WriteObject(writer, data);
        }
    }
}
