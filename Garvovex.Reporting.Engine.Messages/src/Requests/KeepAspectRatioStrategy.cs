/*
 * Flags for how an image keeps its aspect ratio. FitWidth and FitHeight combine into Fit,
 * CropToFit is a bit of its own, and every remaining name reuses one of these same values.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    [Flags]
    public enum KeepAspectRatioStrategy
    {
        None = 0,
        FitWidth = 1,
        FitHeight = 2,
        Fit = FitWidth | FitHeight,
        CropToFit = 4,

        // Other names callers use for the same strategies.
        KeepWidth = FitWidth,
        KeepHeight = FitHeight,
        Width = FitWidth,
        Height = FitHeight,
        WidthAndHeight = Fit,
        WidthResizeHeight = FitWidth,
        HeightResizeWidth = FitHeight,
        LetterBox = Fit,
    }
}
