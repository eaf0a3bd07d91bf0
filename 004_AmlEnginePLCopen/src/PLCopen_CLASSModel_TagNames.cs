/*
 * Holds the local element names of the PLCopen XML model that the extension predicates and wrapper
 * sequences match against. It also provides a helper that derives such a name from a wrapper class
 * name by dropping its Type suffix.
 */
using System;

namespace Aml.Engine.PLCopen
{
    public static class PLCopen_CLASSModel_TagNames
    {
        /// <summary>
        /// Values are case-sensitive and must equal the XML local names exactly, since the
        /// predicates compare with plain string equality.
        /// </summary>
        public const string POU_TYPE = "pou";

        public const string POUS_TYPE = "pous";

        public const string PROJECT_TYPE = "project";

        public const string INTERFACE_TYPE = "interface";
        public const string TYPES_TYPE = "types";
        public const string TYPE_TYPE = "type";
        public const string VARIABLE_TYPE = "variable";
        public const string INPUTVARS_TYPE = "inputVars";
        public const string OUTPUTVARS_TYPE = "outputVars";
        public const string INOUTVARS_TYPE = "inOutVars";
        public const string TRANSITION_TYPE = "transition";
        public const string ACTION_TYPE = "action";
        public const string LOCALVARS_TYPE = "localVars";
        public const string TEMPVARS_TYPE = "tempVars";
        public const string EXTERNALVARS_TYPE = "externalVars";
        public const string GLOBALVARS_TYPE = "globalVars";
        public const string ACCESSVARS_TYPE = "accessVars";
        public const string BODY_TYPE = "body";
        public const string FBD_TYPE = "FBD";
        public const string SFC_TYPE = "SFC";
        public const string ST_TYPE = "ST";
        public const string IL_TYPE = "IL";
        public const string LD_TYPE = "LD";
        public const string STEP_TYPE = "step";
        public const string BLOCK_TYPE = "block";
        public const string ACTIONBLOCK_TYPE = "actionBlock";
        public const string SELECTION_DIVERGENCE_TYPE = "selectionDivergence";
        public const string SELECTION_CONVERGENCE_TYPE = "selectionConvergence";
        public const string SIMULTANEOUS_DIVERGENCE_TYPE = "simultaneousDivergence";
        public const string SIMULTANEOUS_CONVERGENCE_TYPE = "simultaneousConvergence";

        /// <summary>
        /// The class name minus a trailing "Type" is the tag: pouType gives pou, SFCType gives SFC
        /// and typeType gives type. Only one suffix is removed, and a null type throws.
        /// </summary>
        public static string TagName(Type plcOpenWrapperType)
        {
            if (plcOpenWrapperType == null)
            {
                throw new ArgumentNullException(nameof(plcOpenWrapperType));
            }
            return plcOpenWrapperType.Name.TrimEnd("Type");
        }

        /// <summary>
        /// Strips the suffix once when input ends with it, so "actionBlockType" less "Type" leaves
        /// "actionBlock"; a null input or suffix, or no match, returns input unchanged.
        /// </summary>
        internal static string TrimEnd(this string input, string suffixToRemove)
        {
            if (input != null && suffixToRemove != null && input.EndsWith(suffixToRemove))
            {
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }

            return input;
        }
    }
}
