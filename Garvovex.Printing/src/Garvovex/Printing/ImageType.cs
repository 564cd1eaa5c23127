namespace Garvovex.Printing
{
    /// <summary>
    /// Image format a renderer is asked to produce.
    /// </summary>
    public enum ImageType
    {
        Png,
        Jpeg,
        Bmp,
    }
}
