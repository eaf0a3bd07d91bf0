using System;
using System.Runtime.Serialization.Json;

using Aml.Editor.Util;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.Configuration
{
    /// <summary>
    /// Model categories; each Description gives the display caption, which can differ from the
    /// member name. Members take values 0 to 7 in declaration order.
    /// </summary>
    public enum ModelTypeEnum
    {
        [Description("White Papers and AutomationML Standard Libraries")]
        Whitepaper,
        /// <summary>
        /// Shown as "Basic Examples" although the member is named TopLevel.
        /// </summary>
        [Description("Basic Examples")]
        TopLevel,
        [Description("Models according to Best Practice Recommendations")]
        BestPractice,
        [Description("Models according to Application Recommendations")]
        ApplicationRecommendation,
        [Description("User defined Libraries")]
        UserDefined,
        [Description("Advanced Examples")]
        Advanced,
        [Description("Supplementary contents to the AutomationML Books")]
        AMLBook,
        [Description("Experimental Libraries and Work in Progress")]
        Experimental
    }

    /// <summary>
    /// Kinds of part a model is made of: documents, containers, libraries, external parts or
    /// additional documents; values 0 to 4 in order.
    /// </summary>
    public enum ModelPartTypeEnum
    {
        AMLDocument,
        AMLContainer,
        AMLLibrary,
        AMLExternalPart,
        AdditionalDocument
    }
    
}
