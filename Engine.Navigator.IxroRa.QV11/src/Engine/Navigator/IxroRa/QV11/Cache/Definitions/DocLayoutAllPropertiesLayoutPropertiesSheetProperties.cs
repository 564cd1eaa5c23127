using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesLayoutPropertiesSheetProperties : BaseElement, ISheetProperties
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

        private string onActivateMacro_OBSOLETEField;

        /// <remarks/>
        public string OnActivateMacro_OBSOLETE
        {
            get
            {
                return this.onActivateMacro_OBSOLETEField;
            }
            set
            {
                this.onActivateMacro_OBSOLETEField = value;
            }
        }

        private string onDeactivateMacro_OBSOLETEField;

        /// <remarks/>
        public string OnDeactivateMacro_OBSOLETE
        {
            get
            {
                return this.onDeactivateMacro_OBSOLETEField;
            }
            set
            {
                this.onDeactivateMacro_OBSOLETEField = value;
            }
        }

        private bool useApplicationBkgField;

        /// <remarks/>
        public bool UseApplicationBkg
        {
            get
            {
                return this.useApplicationBkgField;
            }
            set
            {
                this.useApplicationBkgField = value;
            }
        }

        private bool useBkgImageField;

        /// <remarks/>
        public bool UseBkgImage
        {
            get
            {
                return this.useBkgImageField;
            }
            set
            {
                this.useBkgImageField = value;
            }
        }

        private bool useColorBkgField;

        /// <remarks/>
        public bool UseColorBkg
        {
            get
            {
                return this.useColorBkgField;
            }
            set
            {
                this.useColorBkgField = value;
            }
        }

        private string sheetIdField;

        /// <remarks/>
        public string SheetId
        {
            get
            {
                return this.sheetIdField;
            }
            set
            {
                this.sheetIdField = value;
            }
        }

        private bool readOnlyField;

        /// <remarks/>
        public bool ReadOnly
        {
            get
            {
                return this.readOnlyField;
            }
            set
            {
                this.readOnlyField = value;
            }
        }

        private FrameParentDef[] childObjectsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public FrameParentDef[] ChildObjects
        {
            get
            {
                return this.childObjectsField;
            }
            set
            {
                this.childObjectsField = value;
            }
        }

        private string stateNameField;

        /// <remarks/>
        public string StateName
        {
            get
            {
                return this.stateNameField;
            }
            set
            {
                this.stateNameField = value;
            }
        }

        #region ISheetProperties

        #region Properties

        IColorAreaDef ISheetProperties.BkgColor
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IImagePresentation ISheetProperties.BkgImageSettings
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfFrameParentDef ISheetProperties.ChildObjects
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfColorAreaDef ISheetProperties.ColorMap
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        object ISheetProperties.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfActionItemDef ISheetProperties.OnActivateActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfActionItemDef ISheetProperties.OnDeactivateActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        IBaseFont ISheetProperties.SheetFont
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        ICondDef ISheetProperties.Show
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        ITabAttributes ISheetProperties.TabAttr
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        ISheetPermissions ISheetProperties.UserPermissions
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        double ISheetProperties.ZoomFactor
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

        void ISheetProperties.CopyFrom(ISheetProperties _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // ISheetProperties
    }
}
