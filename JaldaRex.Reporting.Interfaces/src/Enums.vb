' Integer-backed enumerations used by the interfaces and carried across COM as 4-byte integers;
' several members are aliases declared equal to an earlier member, so they compare equal and are
' interchangeable in code.
Namespace JaldaRex.Reporting.Interfaces

    ' The apps name some values differently; their names are joined on one value.

    Public Enum DataType
        Undefined = 0
        Mixed = 1
        Dimension = 2
        Measure = 3
        MasterMeasure = 4
        Text = 5
        Number = 6
        Time = 7
    End Enum

    Public Enum KeepAspectRatio
        ''' <summary>
        ''' Stretch, DoNotKeepAspectRatio and AspectRatioNone all equal 0, so Enum.ToString on 0 may
        ''' return any one of the four names.
        ''' </summary>
        None = 0
        Stretch = None
        DoNotKeepAspectRatio = None
        AspectRatioNone = None
        Both = 1
        FitInside = Both
        KeepBothAspectRatios = Both
        KeepLeftDown = Both
        FitWidth = 2
        KeepWidthAspectRatio = FitWidth
        FitHeight = 3
        KeepHeightAspectRatio = FitHeight
    End Enum

    Public Enum FallbackOperation
        None = 0
        DoNothing = None
        ExceptionNotRaised = None
        Resize = 1
        SetBounding = Resize
        Reduce = 2
        ApplyAspectRatio = Reduce
        DeleteTagObject = 3
    End Enum

    Public Enum FileFormatKind
        File = 0
        Output = File
        ''' <summary>
        ''' Word through ffAutomation all equal 1, so in a Select Case only the first Case naming
        ''' any of them ever runs for a value of 1.
        ''' </summary>
        Document = 1
        Word = Document
        ffkExcel = Document
        ffkPowerPoint = Document
        kkAddonAndPublish = Document
        ffAutomation = Document
        All = 2
    End Enum

    Public Enum FileFormatCompressionLevel
        None = 0
        Minimum = 1
        Low = 2
        Normal = 3
        Medium = Normal
        High = 4
        Maximum = 5
    End Enum

    Public Enum FileFormatEncryptionUse
        None = 0
    End Enum

    Public Enum FileFormatColoration
        Colored = 0
    End Enum

    Public Enum PropertyType
        ''' <summary>
        ''' Brackets escape names that are keywords; after a qualifier, PropertyType.String needs
        ''' none.
        ''' </summary>
        [String] = 0
        [Boolean] = 1
        ptBoolean = [Boolean]
        Bool = [Boolean]
        [Integer] = 2
        ptInteger = [Integer]
        Float = 3
        FloatingPoint = Float
    End Enum

    Public Enum ValueListType
        List = 0
        Method = 1
        [Custom] = 2
        vltCustom = [Custom]
        vlConstants = 3
    End Enum

End Namespace
