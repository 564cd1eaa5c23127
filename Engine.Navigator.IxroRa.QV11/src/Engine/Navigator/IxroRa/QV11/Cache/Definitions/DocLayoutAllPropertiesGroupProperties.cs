using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesGroupProperties : BaseElement, IGroupProperties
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

        private DocLayoutAllPropertiesGroupPropertiesFieldDefEx[] fieldDefsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FieldDefEx", IsNullable = false)]
        public DocLayoutAllPropertiesGroupPropertiesFieldDefEx[] FieldDefs
        {
            get
            {
                return this.fieldDefsField;
            }
            set
            {
                this.fieldDefsField = value;
            }
        }

        #region IGroupProperties

        #region Properties

        object IGroupProperties.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfFieldDefEx IGroupProperties.FieldDefs
        {
            get
            {
                return new DocLayoutAllPropertiesGroupPropertiesFieldDefExIArrayOfFieldDefEx() { Elements = this.FieldDefs };
            }
        }

        bool IGroupProperties.IsCyclic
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

        object IGroupProperties.Labels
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

        string IGroupProperties.Name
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

        bool IGroupProperties.Present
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

        IArrayOfSortCriteria IGroupProperties.SortCriterias
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IGroupProperties.CopyFrom(IGroupProperties _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IGroupProperties
    }
}
