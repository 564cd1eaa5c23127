using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DocLayoutIValueExpr : IValueExpr
    {
        private string vField;

        /// <remarks/>
        public string v
        {
            get
            {
                return this.vField;
            }
            set
            {
                this.vField = value;
            }
        }

        #region IValueExpr

        #region Properties

        object IValueExpr.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IValueExpr.CopyFrom(IValueExpr _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IValueExpr
    }
}
