/*
 * Binds one template field to a data member under its parent dataset and registers itself with the
 * tag store. The base class produces its value from the single value handed in through
 * ITagField.Optimize. The output hooks and the binding event handler here do nothing.
 */
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagField : ReportTagSingleValue<ITemplateField>, ITagField
    {
        #region constructors
        
        public ReportTagField(ReportTagStore tagStore, ReportTagDataset parent, ITemplateField templateField, string dataMember)
            : base(parent, templateField, dataMember, true)
        {
            tagStore.AddTag(this);
        }

        #endregion

        protected override void PrepareOutput(XRControl outputControl, XRBinding outputBinding)
        {
        }

        protected override void PrepareOutput()
        {
        }

        private void outputControl_EvaluateBinding(object sender, BindingEventArgs e)
        {
        }

        #region ITagField Members

        IDataObj ITagField.DataObj
        {
            get 
            {
                return TemplateEntity.DataObj;
            }
        }

        /// <summary>
        /// Passes the value to the base Optimize, which stores it for the later Produce call.
        /// </summary>
        void ITagField.Optimize(IDataSingleValue OptimizedSingleValue)
        {
            Optimize(OptimizedSingleValue);
        }

        ITemplateEntity ITagField.TemplateEntity
        {
            get
            {
                return this.TemplateEntity;
            }
        }
        
        #endregion
    }
}
