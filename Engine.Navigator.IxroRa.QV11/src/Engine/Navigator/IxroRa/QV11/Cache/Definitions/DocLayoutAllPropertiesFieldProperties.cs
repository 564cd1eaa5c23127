using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesFieldProperties : BaseElement, IFieldProperties, IFieldDescription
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

        private DocLayoutNumberPresentation numberPresentationField;

        /// <remarks/>
        public DocLayoutNumberPresentation NumberPresentation
        {
            get
            {
                return this.numberPresentationField;
            }
            set
            {
                this.numberPresentationField = value;
            }
        }

        private bool isSystemField;

        /// <remarks/>
        public bool IsSystem
        {
            get
            {
                return this.isSystemField;
            }
            set
            {
                this.isSystemField = value;
            }
        }

        #region IFieldProperties

        #region Properties

        bool IFieldProperties.AutoInfo_OBSOLETE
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

        bool IFieldProperties.CanAnd
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldProperties.CanFrequecy
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        object IFieldProperties.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldProperties.DefaultMultiColumn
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

        short IFieldProperties.DefaultMultiLine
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

        short IFieldProperties.DefaultNumAdjust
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

        bool IFieldProperties.DefaultOrderByRow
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

        bool IFieldProperties.DefaultShowBorders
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

        short IFieldProperties.DefaultTextAdjust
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

        bool IFieldProperties.IsAnd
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

        FieldMeans IFieldProperties.Means
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldProperties.IsInputField
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldProperties.IsNumeric
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldProperties.IsSemantic
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        long IFieldProperties.MaxFreq
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IFieldProperties.Name
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        int IFieldProperties.NoOfValues
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IFieldAttributes IFieldProperties.NumberPresentation
        {
            get
            {
                return this.NumberPresentation;
            }
        }

        bool IFieldProperties.NumberPresentationSurvive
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

        IArrayOfActionItemDef IFieldProperties.OnChangeActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IFieldProperties.OnChangeMacro_OBSOLETE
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

        IArrayOfActionItemDef IFieldProperties.OnLockActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IFieldProperties.OnLockMacro_OBSOLETE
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

        IArrayOfActionItemDef IFieldProperties.OnSelectActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IFieldProperties.OnSelectMacro_OBSOLETE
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

        IArrayOfActionItemDef IFieldProperties.OnUnlockActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IFieldProperties.OnUnlockMacro_OBSOLETE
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

        bool IFieldProperties.OneAndOnlyOne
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

        bool IFieldProperties.ShowAlternatives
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

        ISortCriteria IFieldProperties.SortCriteria
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IFieldProperties.CopyFrom(IFieldProperties _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IFieldProperties

        #region IFieldDescription

        #region Properties

        bool IFieldDescription.AlwaysOneSelected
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

        bool IFieldDescription.AndMode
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

        int IFieldDescription.Cardinal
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

        string IFieldDescription.Comment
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

        object IFieldDescription.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IFieldDescription.DistinctOnly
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

        bool IFieldDescription.HasInfo_OBSOLETE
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

        bool IFieldDescription.IsHidden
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

        bool IFieldDescription.IsLocked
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

        bool IFieldDescription.IsNumeric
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

        bool IFieldDescription.IsSemantic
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

        bool IFieldDescription.IsSystem
        {
            get
            {
                return this.IsSystem;
            }
            set
            {
                this.IsSystem = value;
            }
        }

        int IFieldDescription.PossibleCount_OBSOLETE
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

        object IFieldDescription.SrcTables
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

        object IFieldDescription.Tags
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

        long IFieldDescription.TotalCount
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

        #endregion // IFieldDescription

    }
}
