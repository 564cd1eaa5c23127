using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DocLayoutNumberPresentation : BaseElement, IFieldAttributes
    {

        private string typeField;

        /// <remarks/>
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        private int nDecField;

        /// <remarks/>
        public int nDec
        {
            get
            {
                return this.nDecField;
            }
            set
            {
                this.nDecField = value;
            }
        }

        private int useThouField;

        /// <remarks/>
        public int UseThou
        {
            get
            {
                return this.useThouField;
            }
            set
            {
                this.useThouField = value;
            }
        }

        private string fmtField;

        /// <remarks/>
        public string Fmt
        {
            get
            {
                return this.fmtField;
            }
            set
            {
                this.fmtField = value;
            }
        }

        private string decField;

        /// <remarks/>
        public string Dec
        {
            get
            {
                return this.decField;
            }
            set
            {
                this.decField = value;
            }
        }

        private string thouField;

        /// <remarks/>
        public string Thou
        {
            get
            {
                return this.thouField;
            }
            set
            {
                this.thouField = value;
            }
        }

        #region IFieldAttributes

        #region Properties

        object IFieldAttributes.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        short IFieldAttributes.Type
        {
            get
            {
                return (short)(FieldAttributesTypeEnum)System.Enum.Parse(typeof(FieldAttributesTypeEnum), this.Type, false);
            }
            set
            {
                this.Type = ((FieldAttributesTypeEnum)value).ToString("G");
            }
        }
        #endregion // Properties

        #region Methods

        void IFieldAttributes.CopyFrom(IFieldAttributes _From)
        {
            throw new System.NotImplementedException();
        }
        #endregion // Methods

        #endregion // IFieldAttributes
    }
}
