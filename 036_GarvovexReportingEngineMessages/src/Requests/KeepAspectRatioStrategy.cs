using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    [Flags]
    public enum KeepAspectRatioStrategy
    {
        None = 0,
        FitWidth = 1,
        FitHeight = 2,
        /// <summary>
        /// Fit is both flags combined, with the value 3.
        /// </summary>
        Fit = FitWidth | FitHeight,
    }
}
