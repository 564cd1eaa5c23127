using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesLayoutProperties : BaseElement
    {

        private DocLayoutAllPropertiesLayoutPropertiesSheetProperties sheetPropertiesField;

        /// <remarks/>
        public DocLayoutAllPropertiesLayoutPropertiesSheetProperties SheetProperties
        {
            get
            {
                return this.sheetPropertiesField;
            }
            set
            {
                this.sheetPropertiesField = value;
            }
        }
    }
}
