/*
 * Turns a data moniker into the path of a workbook file for the Excel driver. If no file exists at
 * the mapped path, an empty workbook is first extracted there from an embedded resource. The
 * moniker is rejected only if the file is still missing after that step. On success the mapped
 * path is returned.
 */
namespace ScrumTable.DL.Data.Excel {

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using DL.Data.Generic;
    using DL.Data.Excel.Properties;
    using ScrumTable.Common.Reflection;
    
    /// <summary>
    /// Encapsulates a dynamical data backend connection.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP1407:ArrangeVisibilityInHierarchy", Justification = "Members are not used, yet")]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP0100:AdvancedNamingRules", Justification = "Type gets reused in derriving classes")]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP1101:PrefixLocalCallsWithThis", Justification = "StyleCop makes this code unreadable")]
    public class DataConnection : DataConnectionBase {

        internal DataConnection(DataContext context) 
            : base(context) {
        }

        /// <summary>
        /// Validates the moniker.
        /// </summary>
        /// <param name="moniker">The supposedly valid monikier of the unterlying data.</param>
        protected override string ValidateMoniker(String moniker) {
            var filePath = this.DataContext.DriverInformation.MapDataFilePath(moniker);
            // This has to run before the existence check so that a missing workbook gets created
            // first. The exception below then fires only when extraction left no file at the
            // mapped path.
            EnsureFile(filePath);
              
            if (!File.Exists(filePath)) {
                throw new InvalidOperationException(String.Format(Resources.ExcInvalidMoniker, moniker, filePath));
            }

            return filePath;
        }

        /// <summary>
        /// Despite its name, the parameter receives the already mapped file path, not the raw
        /// moniker. An existing file is never overwritten.
        /// </summary>
        private void EnsureFile(String moniker) {
            if (!File.Exists(moniker)) {
                Assembly.GetAssembly(typeof(DataConnection)).ExtractAssemblyResource("Resources.EmptyExcelSheet.xlsx", moniker);
            }   
        }
    }

}
