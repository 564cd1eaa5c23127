// Stands in for Aspose.Pdf's Permissions: the user access flags of an encrypted PDF, valued as the
// bits of the PDF /P entry.
using System;

namespace Aspose.Pdf
{
    [Flags]
    public enum Permissions
    {
        PrintDocument = 1 << 2,
        ModifyContent = 1 << 3,
        ExtractContent = 1 << 4,
        ModifyTextAnnotations = 1 << 5,
        FillForm = 1 << 8,
        ExtractContentWithDisabilities = 1 << 9,
        AssembleDocument = 1 << 10,
        PrintingQuality = 1 << 11,
    }

    // Stands in for Aspose.Pdf's CryptoAlgorithm: the encryption the callers ask for.
    public enum CryptoAlgorithm
    {
        AESx256,
    }
}
