using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesGroupPropertiesFieldDefEx : BaseElement, IFieldDefEx
    {

        private string nameField;

        /// <remarks/>
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        #region IFieldDefEx

        #region Properties

        object IFieldDefEx.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        short IFieldDefEx.Type
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IFieldDefEx.CopyFrom(IFieldDefEx _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IFieldDefEx
    }
}
