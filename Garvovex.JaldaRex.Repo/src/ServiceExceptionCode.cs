/*
 * Numeric error codes for service exceptions, grouped by leading digits into blocks such as
 * 400xxx, 401xxx, 403xxx, 404xxx, 405xxx and 429xxx. Most members of the 405xxx block are written
 * as GenericError plus an offset, so their values all move if GenericError changes.
 */
namespace Garvovex.JaldaRex.Repo
{
    public enum ServiceExceptionCode
    {
        MalformedParameters = 400000,
        UnauthorizedAction = 401010,
        Forbidden = 403000,
        /// <summary>
        /// Codes in this block go up in steps of ten, which leaves gaps between neighbouring
        /// entries.
        /// </summary>
        InvalidLicenseKey = 403010,
        IncompatibleKeyAndControlnumber = 403020,
        WrongLef = 403030,
        LefFileServerUnreachable = 403040,
        CheckInvalidProductLevel = 403050,
        CheckProductExpired = 403060,
        MultipleLicensesFoundInDb = 403070,
        MaxUsersExceeded = 403100,
        MaxDevelopersExceeded = 403110,
        MaxEnginesExceeded = 403120,
        OnDemandNotEnabled = 403130,
        DisabledReport = 403140,
        ResourceNotFound = 404000,
        /// <summary>
        /// Base of the offset block. For example, DuplicateEmail is 405000 + 10 = 405010 and
        /// InvalidSamlSpUrl is 405000 + 630 = 405630. Offsets jump from 240 to 300, from 350 to
        /// 400, and then to 500 and 600, which keeps related codes together.
        /// </summary>
        GenericError = 405000,
        DuplicateEmail = GenericError + 10,
        NotFound = GenericError + 20,
        InvalidDomainAccount = GenericError + 30,
        DuplicatePublishReportTaskReport = GenericError + 40,
        DuplicateFilterField = GenericError + 50,
        NoValuesFilterField = GenericError + 60,
        DuplicateRole = GenericError + 70,
        DuplicateApp = GenericError + 80,
        DuplicateDataConnection = GenericError + 90,
        DuplicateUserName = GenericError + 100,
        DuplicateGroup = GenericError + 110,
        InvalidFilterFieldValue = 450120,
        InvalidPasswordResetLink = GenericError + 130,
        InvalidTrigger = GenericError + 140,
        InUseEmail = GenericError + 150,
        EmptyFile = GenericError + 160,
        DuplicateDomainAccount = GenericError + 170,
        DuplicateConditionRule = GenericError + 180,
        DuplicateCondition = GenericError + 190,
        InvalidImage = GenericError + 200,
        InvalidHubAddress = GenericError + 210,
        NoSmtpConfiguration = GenericError + 220,
        DuplicateEngineHost = GenericError + 230,
        DuplicateReportTitle = GenericError + 240,
        InvalidConnectionDocumentPath = GenericError + 300,
        InvalidClusterAddress = GenericError + 310,
        InvalidSenseProxyUrl = GenericError + 320,
        InvalidConnectionIdentity = GenericError + 330,
        InvalidEmail = GenericError + 340,
        InvalidUsername = GenericError + 350,
        InvalidZipFile = GenericError + 400,
        ImportReportInvalidContent = GenericError + 410,
        WrongZipPassword = GenericError + 420,
        ImportReportMissingTemplate = GenericError + 430,
        ImportReportGarvovexEntityNotFound = GenericError + 440,
        ImportReportVariableNotFound = GenericError + 450,
        ExportReportGenericError = GenericError + 460,
        ImportReportDifferentType = GenericError + 470,
        ImportReportMissingConnection = GenericError + 480,
        InvalidCertificate = GenericError + 500,
        InvalidModel = GenericError + 600,
        InvalidMetadataFormat = GenericError + 610,
        DuplicateEntityId = GenericError + 620,
        InvalidSamlSpUrl = GenericError + 630,
        /// <summary>
        /// Given as a literal in its own 429xxx block, after the offset codes.
        /// </summary>
        TooManyLoginRequests = 429010,
    }
}
