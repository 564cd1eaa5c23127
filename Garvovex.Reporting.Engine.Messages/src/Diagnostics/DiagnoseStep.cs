/*
 * Lists the steps of a connection diagnosis as an enum with no explicit values, so each member's
 * number is its position in the list. Adding or moving a member shifts the number of every member
 * after it.
 */
namespace Garvovex.Reporting.Engine.Messages.Diagnostics
{
    public enum DiagnoseStep
    {
        Initializing,
        ConnectionStringIsValid,

        /// <summary>
        /// Checks against the Garvovex Sense repository and proxy services.
        /// </summary>
        SenseQrsIsReachable,
        SenseQrsCertificateIsValid,
        SenseIsAllowHttp,
        SenseIsValidUser,
        SenseQrsGetVersion,
        SenseQrsGetProxyId,
        SenseQrsAppInfo,
        SenseQrsUserIsRootAdmin,
        SenseQrsGetValidEngines,
        SenseEnginesAreReachable,
        SenseGetAllAppsList,
        SenseLookupQpsPort,
        SenseQpsPortIsReachable,
        SenseGetGarvovexTicket,
        SenseNavigatorCreate,
        
        IxroRaDesktopIsInstalled,
        IxroRaLicenseIsValid,
        IxroRaServiceUserIsAdministrator,
        IxroRaVersionIsCompatible,
    
        IxroRaQMSMachineIsReachable,
        IxroRaServiceUserHasAccessToQMSApi,
        IxroRaClusterIsValid,
        IxroRaClusterHasEngines,
    
        IxroRaQVSMachineIsReachable,
        IxroRaServiceUserHasAccessToQVSApi,
        IxroRaServerHasValidLicenseAndDocuments,
        
        IxroRaDocumentExists,
        IxroRaDocumentIsAccessible,

        /// <summary>
        /// Completed, DecryptionOfPasswords and Any are ordinary members placed after the check
        /// steps. Any has no combining meaning, since the enum has no Flags attribute.
        /// </summary>
        Completed,
        DecryptionOfPasswords,
        Any,

        /// <summary>
        /// The engine's own steps around a navigator's diagnosis.
        /// </summary>
        IncomingConnectionStringMessageReceived,
        ParseConnectionString,
        PerformDiagnosis
    }
}
