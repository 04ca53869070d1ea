/*
 * Turns a report catalog item and its report parameters into a CacheReport through the cache
 * element factory. Each parameter becomes a field definition. Its allowed values come from the
 * parameter's valid values, its data type is mapped through EnumUtil, and its default is resolved
 * against those allowed values.
 */
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Properties;
using ScrumTable.DL.Data.TFS.Services;
using ScrumTable.DL.Data.TFS.Services.Reporting;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class ReportDataLoader : DisposeBase
    {
        private readonly CacheElementFactory _elementFactory;

        #region Constructors

        internal ReportDataLoader(CacheElementFactory elementFactory)
        {
            PreCondition.AssertNotNull(elementFactory, "elementFactory");

            _elementFactory = elementFactory;
        }

        #endregion

        #region Methods

        internal CacheReport LoadReport(ReportService.CatalogItem report, System.Uri fullPath, string postCommandArguments, IList<ReportService.ReportParameter> reportParameters)
        {
            // An empty parameter list is accepted and yields a report with no field definitions.
            PreCondition.AssertNotNull(reportParameters, "reportParameters");

            return _elementFactory.CreateReport(report.Name, report.Path, fullPath, postCommandArguments, GetFieldDefinitions(report, reportParameters));
        }

        #endregion

        #region Private Methods

        internal IEnumerable<CacheFieldDefinition<NamedValue>> GetFieldDefinitions(ReportService.CatalogItem report, IList<ReportService.ReportParameter> reportParameters)
        {
            IList<CacheFieldDefinition<NamedValue>> fieldDef = new List<CacheFieldDefinition<NamedValue>>(reportParameters.Count);
            reportParameters.ForEach(delegate(ReportService.ReportParameter repParam)
                {
                    // Each valid value keeps its label as the name and its value as the value. A
                    // parameter without valid values gets an empty list, so its default is taken
                    // as given.
                    IList<NamedValue> allowedValues = repParam.ValidValues != null
                                                    ? repParam.ValidValues.Convert(vValue => new NamedValue(vValue.Label, vValue.Value))
                                                    : new NamedValue[0];

                    fieldDef.Add(_elementFactory.CreateFieldDefinition<NamedValue>(repParam.Name, repParam.Prompt, EnumUtil.Convert<ReportService.ParameterTypeEnum, ScrumTable.Common.Data.DataType>(repParam.Type), GetFieldDefinitionDefaultValue(repParam, allowedValues), allowedValues, null));
                });

            return fieldDef;
        }

        private NamedValue GetFieldDefinitionDefaultValue(ReportService.ReportParameter repParam, IList<NamedValue> allowedValues)
        {
            // Only the first server default counts. With allowed values, it is matched on Value:
            // default "2" with valid value ("Sprint 2", "2") gives that entry, and no match gives
            // null. Without allowed values, the default becomes both name and value.
            string serverDefaultValue = (repParam.DefaultValues != null) ? repParam.DefaultValues.FirstOrDefault() : null;

            if (serverDefaultValue != null)
            {
                return allowedValues.Count > 0
                    ? allowedValues.Where(allowedValue => allowedValue.Value == serverDefaultValue).FirstOrDefault()
                    : new NamedValue(serverDefaultValue, serverDefaultValue);
            }

            return null;
        }

        #endregion
    }
}
