/*
 * Describes the wrapped reply message of a QDSNeedRestart service operation, carrying a boolean
 * result and a reason string as body elements.
 */
using System.Diagnostics;
using System.ServiceModel;


namespace Engine.Navigator.IxroRa.QV1210.QMSAPI {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "QDSNeedRestartResponse", WrapperNamespace = "http://ws.lanrinix.com/QMS/11/", IsWrapped = true)]
    internal class QDSNeedRestartResponse {
        /// <summary>
        /// Order 0 puts the result element before reason inside the wrapper; changing Order values
        /// changes the expected wire layout.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://ws.lanrinix.com/QMS/11/", Order = 0)]
        public bool QDSNeedRestartResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://ws.lanrinix.com/QMS/11/", Order = 1)]
        public string reason;

        /// <summary>
        /// The serializer needs this parameterless constructor to create an instance before filling
        /// the fields.
        /// </summary>
        public QDSNeedRestartResponse() {
        }

        public QDSNeedRestartResponse(bool QDSNeedRestartResult, string reason) {
            this.QDSNeedRestartResult = QDSNeedRestartResult;
            this.reason = reason;
        }
    }
}
