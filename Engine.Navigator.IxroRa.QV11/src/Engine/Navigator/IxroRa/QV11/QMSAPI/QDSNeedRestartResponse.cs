namespace Engine.Navigator.IxroRa.QV11.QMSAPI {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="QDSNeedRestartResponse", WrapperNamespace="http://ws.lanrinix.com/QMS/11/", IsWrapped=true)]
    internal class QDSNeedRestartResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=0)]
        public bool QDSNeedRestartResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.lanrinix.com/QMS/11/", Order=1)]
        public string reason;
        
        public QDSNeedRestartResponse() {
        }
        
        public QDSNeedRestartResponse(bool QDSNeedRestartResult, string reason) {
            this.QDSNeedRestartResult = QDSNeedRestartResult;
            this.reason = reason;
        }
    }
}
