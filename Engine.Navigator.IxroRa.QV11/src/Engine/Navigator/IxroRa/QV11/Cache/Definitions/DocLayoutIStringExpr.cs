using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DocLayoutIStringExpr : IStringExpr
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

        #region IStringExpr

        #region Properties

        object IStringExpr.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IStringExpr.CopyFrom(IStringExpr _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IStringExpr

    }
}
