using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutSheetObjectPropertiesDbGetTableInfo : BaseElement, IReturn1
    {

        private string[] columnNamesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ColumnName", IsNullable = false)]
        public string[] ColumnNames
        {
            get
            {
                return this.columnNamesField;
            }
            set
            {
                this.columnNamesField = value;
            }
        }

        private DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr[] columnAttrsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ColumnAttr", IsNullable = false)]
        public DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr[] ColumnAttrs
        {
            get
            {
                return this.columnAttrsField;
            }
            set
            {
                this.columnAttrsField = value;
            }
        }

        #region IReturn1

        #region Properties
        IArrayOfFieldAttributes IReturn1.ColumnAttrs
        {
            get
            {
                return new DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttrs() { Elements = this.ColumnAttrs };
            }
        }

        int IReturn1.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        object IReturn1.ColumnNames
        {
            get
            {
                return this.ColumnNames;
            }
        }

        #endregion // Properties

        #endregion // IReturn1
    }
}
