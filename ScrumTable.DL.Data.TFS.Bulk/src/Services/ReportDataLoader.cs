/*
 * Turns raw reporting service catalog items and their parameters into cache reports through the
 * element factory. Each report parameter becomes a field definition. That definition holds the
 * prompt, the converted data type, the allowed values taken from the parameter's valid values, and
 * a default value resolved against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Services.Reporting;
using ReportService = ScrumTable.DL.Data.TFS.Services.Reporting.ReportService;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class ReportDataLoader : DisposeBase
    {
        private readonly CacheElementFactory _elementFactory;

        #region Construction and Destruction

        internal ReportDataLoader(CacheElementFactory elementFactory)
        {
            PreCondition.AssertNotNull(elementFactory, "elementFactory");

            _elementFactory = elementFactory;
        }

        #endregion

        #region Internal Methods

        internal CacheReport LoadReport(ReportService.CatalogItem report, Uri fullPath, string postCommandArguments, IList<ReportService.ReportParameter> reportParameters)
        {
            // Only reportParameters is asserted. A null report fails when its Name is read.
            PreCondition.AssertNotNull(reportParameters, "reportParameters");

            return _elementFactory.CreateReport(
                report.Name,
                report.Path,
                fullPath,
                postCommandArguments,
                GetFieldDefinitions(report, reportParameters));
        }

        #endregion

        #region Private helpers

        internal IEnumerable<CacheFieldDefinition<NamedValue>> GetFieldDefinitions(ReportService.CatalogItem report, IList<ReportService.ReportParameter> reportParameters)
        {
            // Builds one definition per parameter, in parameter order, with the capacity set to
            // the parameter count.
            var fieldDef = new List<CacheFieldDefinition<NamedValue>>(reportParameters.Count);

            reportParameters.ForEach(repParam =>
                {
                    // Null ValidValues gives an empty list. An empty list means any server default
                    // is used as given rather than matched.
                    IList<NamedValue> allowedValues =
                        repParam.ValidValues != null
                            ? repParam.ValidValues.Convert(vValue => new NamedValue(vValue.Label, vValue.Value))
                            : new NamedValue[0];
                    fieldDef.Add(
                        _elementFactory.CreateFieldDefinition(
                            repParam.Name,
                            repParam.Prompt,
                            repParam.Type.Convert<ReportService.ParameterTypeEnum, DataType>(),
                            GetFieldDefinitionDefaultValue(repParam, allowedValues),
                            allowedValues));
                }
            );
            return fieldDef;
        }

        private NamedValue GetFieldDefinitionDefaultValue(ReportService.ReportParameter repParam, IList<NamedValue> allowedValues)
        {
            // Only the first server default counts. With no defaults, or a null list, the result
            // is null.
            var serverDefaultValue = (repParam.DefaultValues != null) ? repParam.DefaultValues.FirstOrDefault() : null;
            if (serverDefaultValue != null)
            {
                // With allowed values, the default must match one of their values. Example:
                // default "2" with allowed ("Two", "2") returns that entry, while default "5"
                // returns null. Without allowed values, the default becomes both name and value.
                if (allowedValues.Count > 0)
                    return allowedValues.Where(allowedValue => ((NamedValue<string>)allowedValue).Value == serverDefaultValue).FirstOrDefault();
                return new NamedValue(serverDefaultValue, serverDefaultValue);
            }
            return null;
        }

        #endregion
    }
}
