/*
 * Creates and maintains this editor's own MetaInformation entry in a CAEX file, recognised by the
 * AmlEditorWriterID constant. EditorMetaInformation builds a fresh entry on every read, stamped
 * with the current local time and the assembly version. UpdateAmlEditorMetaInformation refreshes
 * an existing editor entry and writes it back. If there is none, it adds a new one only when the
 * file has no meta information at all.
 */
using System;
using System.Linq;
using System.Xml;
using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels;

public class MetaDataInformationViewModel
{
    public const string AmlEditorWriterID = "916578CA-FE0D-474E-A4FC-9E1719892369";
    public const string AmlEditorWriterName = "QuaviFen Editor";

    /// <summary>
    /// Expression-bodied, so every access builds a new object. WriterRelease and WriterVersion are
    /// null when the assembly reports no version.
    /// </summary>
    public static MetaInformation EditorMetaInformation => new()
    {
        LastWritingDateTime = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified),
        WriterVendorURL = "www.vendor.example",
        WriterID = AmlEditorWriterID,
        WriterName = AmlEditorWriterName,
        WriterProjectID = "unspecified",
        WriterProjectTitle = "unspecified",
        WriterRelease = typeof(MetaDataInformationViewModel).Assembly.GetName().Version?.ToString(),
        WriterVendor = "QuaviFen e.V.",
        WriterVersion = typeof(MetaDataInformationViewModel).Assembly.GetName().Version?.ToString()
    };

    public static void UpdateMetaInformation(MetaInformation information) 
    {
        // Entries from other writers are left untouched; for the editor's own entry only the time
        // and version fields change, and the rest is kept.
        if (information.WriterID != AmlEditorWriterID)
            return;

        // Unspecified mode writes the local time without a UTC offset.
        information.LastWritingDateTime = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified);
        information.WriterRelease = typeof(MetaDataInformationViewModel).Assembly.GetName().Version?.ToString();
        information.WriterVersion = typeof(MetaDataInformationViewModel).Assembly.GetName().Version?.ToString();
    }

    internal static void SetAmlEditorMetaInformation(CAEXFileType caexFile)
    {
        caexFile.SetMetaInformation(EditorMetaInformation);
    }

    internal static void DeleteAmlEditorMetaInformation(CAEXFileType caexFile)
    {
        caexFile.DeleteMetaInformation(AmlEditorWriterID);
    }

    internal static void UpdateAmlEditorMetaInformation(CAEXFileType caexFile)
    {
        var amlEditorMetaInformation = caexFile.GetMetaInformation(AmlEditorWriterID);
        if (amlEditorMetaInformation is null) 
        {
            if (caexFile.GetMetaInformation().Any())
                // there are other meta information, even from other vendors
                return;
            caexFile.SetMetaInformation(EditorMetaInformation);
        }
        else
        {
            UpdateMetaInformation(amlEditorMetaInformation);
            // The refreshed entry is handed back to the file through SetMetaInformation.
            caexFile.SetMetaInformation(amlEditorMetaInformation);
        }
    }
}
