/*
 * Extends the Aspose StyleFlag with a constructor that can switch on a fixed set of flags in a
 * single call.
 */
namespace Garvovex.Cells.Wrapper
{
    public class StyleFlag : Aspose.Cells.StyleFlag
    {
        /// <summary>
        /// With the default false, nothing is set and the flags keep their base defaults. With
        /// true, the border, font, number format, alignment, shading, lock and hide-formula flags
        /// listed below are set.
        /// </summary>
        public StyleFlag(bool allActivated = false)
        {
            if (!allActivated)
                return;

            Borders = true;
            LeftBorder = true;
            RightBorder = true;
            TopBorder = true;
            BottomBorder = true;
            DiagonalDownBorder = true;
            DiagonalUpBorder = true;

            Font = true;

            FontSize = true;
            FontName = true;
            FontColor = true;
            FontBold = true;
            FontItalic = true;
            FontUnderline = true;
            FontStrike = true;
            FontScript = true;

            NumberFormat = true;

            HorizontalAlignment = true;
            VerticalAlignment = true;
            Indent = true;
            Rotation = true;
            WrapText = true;
            ShrinkToFit = true;
            TextDirection = true;

            CellShading = true;
            Locked = true;
            HideFormula = true;
        }
    }
}
