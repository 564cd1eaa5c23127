namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class DocLayoutSheetObjectLayout : BaseElement
    {
        private DocLayoutFrame frameField;

        public DocLayoutFrame Frame {
            get {
                return this.frameField;
            }
            set {
                this.frameField = value;
            }
        }
    }
}
