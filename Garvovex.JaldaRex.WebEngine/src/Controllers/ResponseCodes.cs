namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>Codes put in the body of error responses; 0 is success, as for every response.</summary>
    public enum ErrorCode
    {
        General = 1,
        NotFound = 2,
        NoTaskFilesFound = 3,
        SecurityExceptionNotAuthorized = 4
    }

    /// <summary>Outcome codes of a sign-in action, as LoginController writes them.</summary>
    public static class ActionResponseStatus
    {
        public const int SUCCESS = 0;
        public const int FAILURE = 1;
    }

    /// <summary>Outcome codes of the SAML sign-in.</summary>
    public enum ResponseCode
    {
        Success = 0,
        NotAuthorized = 1
    }
}
