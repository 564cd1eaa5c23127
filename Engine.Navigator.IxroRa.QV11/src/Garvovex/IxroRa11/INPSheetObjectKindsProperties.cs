#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    /// <summary>
    /// Properties of a button object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPButtonProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a container object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPContainerProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a currentselection object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPCurrentSelectionProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a customobject object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPCustomObjectProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a inputbox object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPInputBoxProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a linearrow object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPLineArrowProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a listbox object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPListBoxProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a multibox object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPMultiBoxProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a searchobject object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPSearchObjectProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a statisticsbox object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPStatisticsBoxProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a slider object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPSliderProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a textobject object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPTextObjectProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a bookmarkobject object: its frame, show condition and Apply.
    /// </summary>
    internal interface INPBookmarkObjectProperties : INPSheetObjectProperties
    {
    }

    /// <summary>
    /// Properties of a sheet: its show condition and Apply.
    /// </summary>
    internal interface INPSheetProperties : INPGraphicalObjectProperties
    {
    }
}
