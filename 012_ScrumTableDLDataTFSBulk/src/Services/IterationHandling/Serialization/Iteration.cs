/*
 * XML shape of one stored iteration. All four values are attributes, and GetFileStartAndEndDate
 * looks entries up by IterationId to read their start and end dates.
 */
using System;
using System.Xml.Serialization;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling.Serialization
{
    [XmlType("Iteration")]
    public class Iteration
    {
        #region Properties

        [XmlAttribute]
        public Int32 IterationId { get; set; }
        [XmlAttribute]
        public String IterationPathName { get; set; }
        [XmlAttribute]
        public DateTime StartDate { get; set; }
        [XmlAttribute]
        public DateTime EndDate { get; set; }

        #endregion
    }
}
