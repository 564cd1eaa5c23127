// Stands in for Aspose.Pdf's License: the product runs unlicensed, so applying a licence does nothing.
using System.IO;

namespace Aspose.Pdf
{
    public partial class License
    {
        public void SetLicense(Stream stream)
        {
        }
    }
}
