/*
 * Extension helpers over LINQ to XML elements of a PLCopen document. Predicates recognise element
 * kinds by local name alone, so any namespace passes. Language tests wrap a pou in pouType and
 * inspect its first body. Lookups walk up to the enclosing pou or search descendants by globalId,
 * and factories turn an element into its typed wrapper through the shared PLCopenTypeDictionary.
 * Variable-role predicates combine the element test with a test on the parent list, and Vars
 * enumerates an interface's variables lazily across every list kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// ReSharper disable InconsistentNaming

namespace Aml.Engine.PLCopen.Extensions
{
    public static class PLCopenExtensions
    {
        #region XElement tests and getters

        /// <summary>
        /// Element-kind predicates like this one compare only the local name with a constant from
        /// PLCopen_CLASSModel_TagNames, so namespace and prefix are ignored; the node must not be
        /// null, since its Name is read directly.
        /// </summary>
        public static bool IsProject(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.PROJECT_TYPE;
        }
        
        public static bool IsPou(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.POU_TYPE;
        }

        /// <summary>
        /// Returns false for anything but a pou; otherwise a fresh pouType wrapper is made and only
        /// the first body element is checked for an SFC child. IsFBDPou, IsILPou, IsSTPou and
        /// IsLDPou follow the same steps for their own language element.
        /// </summary>
        public static bool IsSFCPou(this XElement node)
        {
            if (!node.IsPou())
            {
                return false;
            }

            var pou = new pouType(node);
            // Exists is tested first so First is only read when the sequence reports a body.
            return pou.body.Exists && pou.body.First.SFC.Exists;
        }

        public static bool IsFBDPou(this XElement node)
        {
            if (!node.IsPou())
            {
                return false;
            }

            var pou = new pouType(node);
            return pou.body.Exists && pou.body.First.FBD.Exists;
        }

        /// <summary>
        /// Combines the namespace of the node with the given <paramref name="tagname"/>.
        /// </summary>
        /// <param name="node">The XML node.</param>
        /// <param name="tagname">The tag name to qualify.</param>
        /// <returns>
        /// A qualified <see cref="XName"/> object.
        /// </returns>
        internal static XName XName(this XElement node, string tagname)
        {
            // The namespace is taken from the node, so names built here match children written in
            // the same namespace as their parent.
            XNamespace nPLCopenBasic = node?.Name.Namespace;
            // With no namespace the bare string converts implicitly to an XName; otherwise, for a
            // node in namespace ns and tagname "interface", the result is {ns}interface.
            return nPLCopenBasic == XNamespace.None ? tagname : nPLCopenBasic + tagname;
        }

        /// <summary>
        /// The wrapper type is chosen by the element's local name through the singleton
        /// PLCopenTypeDictionary; a null element or a local name with no registered creator throws,
        /// and the creator's result is returned as is.
        /// </summary>
        public static PLCopenWrapper CreatePLCopenWrapper(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (!PLCopenTypeDictionary.Instance.TryGetCreator(element.Name.LocalName, out var creator))
            {
                throw new ArgumentException("Don't know how to wrap XML node of " + element.Name, nameof(element));
            }

            return creator(element);
        }

        /// <summary>
        /// Null input gives null. A non-null element goes through the non-generic factory, so an
        /// unknown tag still throws, while a wrapper that is not a T becomes null through the as
        /// cast.
        /// </summary>
        public static T CreatePLCopenWrapper<T>(XElement xmlNode)
            where T : PLCopenWrapper
        {
            return (xmlNode == null ? null : xmlNode.CreatePLCopenWrapper()) as T;
        }

        public static bool IsILPou(this XElement node)
        {
            if (!node.IsPou())
            {
                return false;
            }

            var pou = new pouType(node);
            return pou.body.Exists && pou.body.First.IL.Exists;
        }

        public static bool IsSTPou(this XElement node)
        {
            if (!node.IsPou())
            {
                return false;
            }

            var pou = new pouType(node);
            return pou.body.Exists && pou.body.First.ST.Exists;
        }

        public static bool IsLDPou(this XElement node)
        {
            if (!node.IsPou())
            {
                return false;
            }

            var pou = new pouType(node);
            return pou.body.Exists && pou.body.First.LD.Exists;
        }
        
        public static bool IsPous(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.POUS_TYPE;
        }
        
        public static bool IsBlock(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.BLOCK_TYPE;
        }
        
        public static bool IsTypes(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.TYPES_TYPE;
        }
        
        public static bool IsVariable(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.VARIABLE_TYPE;
        }
        
        public static bool IsStep(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.STEP_TYPE;
        }

        public static bool IsFBD(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.FBD_TYPE;
        }

        public static bool IsSFC(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.SFC_TYPE;
        }

        public static bool IsLD(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.LD_TYPE;
        }

        public static bool IsBody(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.BODY_TYPE;
        }

        /// <summary>
        /// The four branch predicates tell SFC divergence and convergence elements apart by exact
        /// tag; the selection and simultaneous forms are separate names.
        /// </summary>
        public static bool IsSimultaneousConvergence(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.SIMULTANEOUS_CONVERGENCE_TYPE;
        }

        public static bool IsSimultaneousDivergence(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.SIMULTANEOUS_DIVERGENCE_TYPE;
        }

        public static bool IsSelectionConvergence(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.SELECTION_CONVERGENCE_TYPE;
        }

        public static bool IsSelectionDivergence(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.SELECTION_DIVERGENCE_TYPE;
        }
        #endregion XElement tests and getters

        #region XElement change element data: name, type, value, add child, remove, replace...

        #region GlobalID

        /// <summary>
        /// Creates the globally unique identifier.
        /// </summary>
        /// <returns>A globally unique identifier string.</returns>
        /// <remarks>Combines 'AML' with [Guid.NewGuid().ToString("N")] separated by an underscore.
        /// Example: AML_aa9d474f688749f5890299c166f14e34</remarks>
        public static string CreateGlobalID()
        {
            // Format "N" gives 32 hex digits without hyphens, so with the "AML_" prefix the id is
            // always 36 characters long.
            var guid = Guid.NewGuid();
            return "AML_" + guid.ToString("N");
        }


        /// <summary>
        /// Joins the file the node's document was loaded from (else the document base URI) and the
        /// identifier with "#"; a detached node or one without either gives "#id".
        /// </summary>
        public static string CreateRefUri(this XElement node, string globalId)
        {
            return ((node.Document as PLCopenDocument)?.FileName ?? node.Document?.BaseUri) + "#" + globalId;
        }

        /// <summary>
        /// Joins the two parts with no checks; a null or empty fileName yields just "#" followed by
        /// the id.
        /// </summary>
        public static string CreateRefUri(string globalId, string fileName)
        {
            return fileName + "#" + globalId;
        }

        /// <summary>
        /// Role predicates like this one require the element to be a variable and its direct parent
        /// to be the matching list, for example a variable under inputVars; the parent is
        /// dereferenced, so the variable must have one.
        /// </summary>
        public static bool IsInputVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsInputVars();
        }

        public static bool IsOutputVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsOutputVars();
        }

        public static bool IsInOutVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsInOutVars();
        }

        public static bool IsLocalVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsLocalVars();
        }

        public static bool IsTempVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsTempVars();
        }

        public static bool IsExternalVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsExternalVars();
        }

        public static bool IsGlobalVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsGlobalVars();
        }

        public static bool IsAccessVariable(this XElement node)
        {
            return node.IsVariable() && node.Parent.IsAccessVars();
        }

        /// <summary>
        /// Returns a new pouType for the node itself when it is a pou. Otherwise it returns one for
        /// the nearest pou ancestor, found by walking Parent links upward, or null when the walk
        /// reaches the root without one. Each call builds a fresh wrapper, so cached sequences are
        /// not shared between calls.
        /// </summary>
        public static pouType Pou(this XElement node)
        {
            if (node.IsPou())
            {
                return new pouType(node);
            }

            var current = node.Parent;
            while (current != null)
            {
                if (current.IsPou())
                {
                    return new pouType(current);
                }

                current = current.Parent;
            }

            return null;
        }

        /// <summary>
        /// List-kind predicates used by the variable-role tests above; like the others they match
        /// the local name only.
        /// </summary>
        public static bool IsInputVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.INPUTVARS_TYPE;
        }

        public static bool IsInterface(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.INTERFACE_TYPE;
        }

        public static bool IsTransition(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.TRANSITION_TYPE;
        }

        public static bool IsAction(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.ACTION_TYPE;
        }

        public static bool IsActionBlock(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.ACTIONBLOCK_TYPE;
        }

        public static bool IsOutputVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.OUTPUTVARS_TYPE;
        }

        public static bool IsInOutVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.INOUTVARS_TYPE;
        }

        public static bool IsLocalVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.LOCALVARS_TYPE;
        }

        public static bool IsTempVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.TEMPVARS_TYPE;
        }

        public static bool IsExternalVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.EXTERNALVARS_TYPE;
        }

        public static bool IsGlobalVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.GLOBALVARS_TYPE;
        }

        public static bool IsAccessVars(this XElement node)
        {
            return node.Name.LocalName == PLCopen_CLASSModel_TagNames.ACCESSVARS_TYPE;
        }

        public static XElement FindVariableWithId(this XElement node, string globalId)
        {
            // Searches all descendants named variable in the start node's namespace, in document
            // order, and returns the first whose unqualified globalId attribute equals the id, or
            // null if none matches. Elements without the attribute compare as null, so a null id
            // matches the first such variable.
            return node.Descendants(node.XName("variable"))
                .FirstOrDefault(element => element.Attribute("globalId")?.Value == globalId);
        }

        public static XElement FindPOUWithId(this XElement node, string globalId)
        {
            // Same search as FindVariableWithId, but over pou elements.
            return node.Descendants(node.XName("pou"))
                .FirstOrDefault(element => element.Attribute("globalId")?.Value == globalId);
        }

        public static string VarClassName(this XElement node)
        {
            // Removes every occurrence of "Vars" from the local name: inputVars gives input and
            // accessVars gives access; a name without it comes back unchanged.
            return node.Name.LocalName.Replace("Vars", "");
        }
        
        /// <summary>
        /// Gets all variable elements.
        /// </summary>
        /// <param name="vinterface">The input, output, inoutput, local, external, access variables.</param>
        /// <returns>A PLCopen wrapped XML object (at first just variable, later maybe more like struct variable).</returns>
        public static IEnumerable<IPLCopenWrapper> Vars(this interfaceType vinterface)
        {
            // A null interface yields an empty sequence rather than throwing; because the method
            // is an iterator, this check runs on the first MoveNext.
            if (vinterface == null)
            {
                yield break;
            }

            // Lists are visited in a fixed order: input, output, inOut, local, temp, external,
            // global, access. Of each kind only the first list element is read, so variables in a
            // second list of the same kind are not yielded.
            if (vinterface.inputVars.Exists)
            {
                var invar = vinterface.inputVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.outputVars.Exists)
            {
                var invar = vinterface.outputVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.inOutVars.Exists)
            {
                var invar = vinterface.inOutVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.localVars.Exists)
            {
                var invar = vinterface.localVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.tempVars.Exists)
            {
                var invar = vinterface.tempVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.externalVars.Exists)
            {
                var invar = vinterface.externalVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            if (vinterface.globalVars.Exists)
            {
                var invar = vinterface.globalVars.First;
                if (invar.variable.Exists)
                {
                    foreach (var variable in invar.variable)
                    {
                        yield return variable;
                    }
                }
            }

            // The access list ends the iteration, so a missing list or variable set here simply
            // stops it.
            if (!vinterface.accessVars.Exists)
            {
                yield break;
            }

            var invar3 = vinterface.accessVars.First;
            if (!invar3.variable.Exists)
            {
                yield break;
            }

            foreach (var variable in invar3.variable)
            {
                yield return variable;
            }
        }
        
        #endregion GlobalID

        #endregion XElement change element data
    }
}
