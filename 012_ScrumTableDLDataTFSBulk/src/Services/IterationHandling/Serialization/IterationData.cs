/*
 * Root of the stored iteration file; Iteration elements sit directly under the root, and the list
 * can be null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling.Serialization
{
    [XmlRoot(ElementName = "IterationData")]
    public class IterationData
    {
        #region Properties

        [XmlElement("Iteration")]
        public List<Iteration> Iterations { get; set; }

        #endregion
    }
}
