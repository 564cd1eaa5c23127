/*
 * Adapts a single value template node for the report and exposes its data single value through
 * ITemplateSingleValue.
 */
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using SingleValueContentNode = Garvovex.Reporting.Reports.Tree.Content.SingleValueNode;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal class TemplateSingleValue : TemplateDataEntity<SingleValueNode, SingleValueContentNode, 
        SingleValueNodeSettings, IDataSingleValue>, ITemplateSingleValue
    {
        /// <summary>
        /// Casts general node settings to SingleValueNodeSettings, throwing InvalidCastException
        /// for any other settings type, then chains to the typed constructor.
        /// </summary>
        public TemplateSingleValue(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, 
            IDataApps dataApps) : this(officeReport, (SingleValueNodeSettings)templateNodeSettings, dataApps)
        { }

        public TemplateSingleValue(OfficeReport officeReport, 
            SingleValueNodeSettings singleValueNodeSettings, IDataApps dataApps) : base(officeReport, singleValueNodeSettings, dataApps)
        { }

        IDataSingleValue ITemplateSingleValue.DataSingleValue => DataI;
    }
}
