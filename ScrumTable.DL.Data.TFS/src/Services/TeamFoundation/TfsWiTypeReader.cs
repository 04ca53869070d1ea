using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Xml;
using ScrumTable.DL.Data.TFS.Properties;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// The work item type reader, enables the user to read the type specific
    /// configuration data from the TFS server. This is useful for different
    /// work item types, since they have different workflow transition, have
    /// different field definitions and so on.
    /// </summary>
    public class TfsWiTypeReader
    {
        /// <summary>
        /// The work item type definition (as xml document)
        /// </summary>
        private readonly XmlDocument _workItemTypeDefinition;

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsWiTypeReader"/> class.
        /// </summary>
        /// <param name="type">The work item type to read the type info for.</param>
        public TfsWiTypeReader(WorkItemType type)
        {
            PreCondition.AssertNotNull(type, "type");

            // A null export is turned into ArgumentException naming the type, so every other
            // member can rely on a non-null document.
            this._workItemTypeDefinition = type.Export(false);
            if (this._workItemTypeDefinition == null)
            {
                throw new ArgumentException(string.Format(Resources.ExcWiTypeReaderDefNotFound, type.Name));
            }
        }

        /// <summary>
        /// Gets a default field value.
        /// </summary>
        /// <param name="fieldRefName">The reference name of the field to receive the default value for.</param>
        /// <param name="fieldType">Type of the field value to return.</param>
        /// <returns>the default field value of the referenced work item type.</returns>
        public object GetDefaultFieldValue(string fieldRefName, Type fieldType)
        {
            PreCondition.AssertNotNullOrEmpty(fieldRefName, "fieldRefName");
            PreCondition.AssertNotNull(fieldType, "fieldType");

            // The path is relative to the document element. fieldRefName sits inside a
            // single-quoted XPath literal, so it must not contain an apostrophe.
            XmlNode defaultValueNode = this._workItemTypeDefinition.DocumentElement.SelectSingleNode("WORKITEMTYPE/FIELDS/FIELD[@refname='" + fieldRefName + "']/DEFAULT");
            if (defaultValueNode != null)
            {
                string defaultValue = defaultValueNode.GetAttributeValue("value");
                // A DEFAULT element without a value attribute yields null, just as a missing
                // DEFAULT does.
                if (defaultValue != null)
                {
                    // Conversion failures come from ChangeType and reach the caller.
                    return defaultValue.ChangeType(fieldType);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the work item workflow transitions.
        /// </summary>
        /// <returns>an enumeration with all possible work item workflow transitions</returns>
        public IEnumerable<Transition> GetWorkflowTransitions()
        {
            // Lazy: nothing is read until enumeration. A document with no element or no
            // transitions yields an empty sequence.
            if (this._workItemTypeDefinition.DocumentElement != null)
            {
                var workflowTransitions = this._workItemTypeDefinition.DocumentElement.SelectNodes("WORKITEMTYPE/WORKFLOW/TRANSITIONS/TRANSITION");

                foreach (XmlNode transitionNode in workflowTransitions)
                {
                    // A new object per TRANSITION node, returned in document order.
                    Transition transition = new Transition();
                    transition.From = transitionNode.GetAttributeValue("from");
                    transition.To = transitionNode.GetAttributeValue("to");

                    yield return transition;
                }
            }
        }

        /// <summary>
        /// Internal class, encapsulates a work item workflow transition
        /// </summary>
        public class Transition
        {
            /// <summary>
            /// Gets or sets the origin of the transition.
            /// </summary>
            /// <value>
            /// From.
            /// </value>
            public string From { get; internal set; }

            /// <summary>
            /// Gets or sets the target of the transition.
            /// </summary>
            /// <value>
            /// To.
            /// </value>
            public string To { get; internal set; }
        }
    }
}
