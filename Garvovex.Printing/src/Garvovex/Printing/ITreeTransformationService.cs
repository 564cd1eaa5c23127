namespace Garvovex.Printing
{
    /// <summary>
    /// Turns a report request's template tree into content requests and takes their responses.
    /// </summary>
    public interface ITreeTransformationService
    {
        bool Accepts(IContentNodeResponse response);

        void Process(IContentNodeResponse response);

        void Process(IReportRequest reportRequest);
    }
}
