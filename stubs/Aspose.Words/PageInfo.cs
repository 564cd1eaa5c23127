// Stands in for Aspose.Words.Rendering.PageInfo: the size of a rendered page in points.
namespace Aspose.Words.Rendering
{
    public class PageInfo
    {
        public PageInfo(float widthInPoints, float heightInPoints)
        {
            WidthInPoints = widthInPoints;
            HeightInPoints = heightInPoints;
        }

        public float WidthInPoints { get; }
        public float HeightInPoints { get; }
    }
}
