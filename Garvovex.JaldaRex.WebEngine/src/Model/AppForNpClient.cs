namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// An app as the desktop designer lists it: the id as 32 hex digits.
    /// </summary>
    public class AppForNpClient
    {
        public virtual string Id { get; set; }
    }
}
