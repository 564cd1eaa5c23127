/*
 * Checks that a license key and a control number belong together. The key's 16 digits are
 * regrouped as four space-separated blocks and prefixed with "QV". A CRC-16 of the ASCII bytes of
 * that string is computed, and 10000 is added to it. Any mismatch, wrong digit count or short key
 * throws ServiceException.
 */
using System.Text;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class LicensePreemptiveVerification
    {
        public static void Check(string aLicenseKey, int aControlNumber)
        {
            string vLicenseKeyFormatted = FormatLicenseKey(aLicenseKey);
            ValidateLicenseKeyAndControlNum(vLicenseKeyFormatted, aControlNumber);
        }

        private static ushort crc16(byte[] bytes)
        {
            // Starts at 0xffff and processes each byte from its lowest bit. The register is
            // shifted right, and XORed with 0x8408 when the low bits differ.
            uint crc = 0xffff;
            for (var j = 0; j < bytes.Length; j++)
            {
                uint data = bytes[j];
                for (uint i = 0; i < 8; i++, data >>= 1)
                    if ((crc & 1) != (data & 1))
                        crc = (crc >> 1) ^ 0x8408;
                    else
                        crc >>= 1;
            }
            // Inverts the register, then swaps its two low bytes. The final ushort cast drops
            // everything above 16 bits.
            crc = ~crc;
            uint temporary = crc;
            crc = (crc << 8) | ((temporary >> 8) & 0xFF);
            return (ushort) crc;
        }

        private static void ValidateLicenseKeyAndControlNum(string aLicenseKeyFormatted, int aControlNumber)
        {
            string licenseKeyFormattedForQV = "QV" + aLicenseKeyFormatted;
            // With exception fallbacks, any non-ASCII character would throw, but the string here
            // holds only "QV", digits and spaces.
            var encoding = Encoding.GetEncoding("us-ascii",
                new EncoderExceptionFallback(),
                new DecoderExceptionFallback());
            ushort crc = crc16(encoding.GetBytes(licenseKeyFormattedForQV));
            // The CRC lies in 0 to 65535, so a matching control number lies in 10000 to 75535.
            int vControlNumComputed = 10000 + crc;

            if (aControlNumber != vControlNumComputed)
                throw new ServiceException("Incompatible Key And Controlnumber",
                    ServiceExceptionCode.IncompatibleKeyAndControlnumber);
        }

        private static string FormatLicenseKey(string aLicenseKey)
        {
            const int cvLicenseKeyLen = 16; // after removing hyphens!
            // The first check only rejects raw input shorter than 16 characters; non-digits are
            // dropped afterwards.
            int vLength = aLicenseKey.Length;
            if (vLength < cvLicenseKeyLen)
                throw new ServiceException("InvalidLicenseKey", ServiceExceptionCode.InvalidLicenseKey);

            string vOnlyNumbersLicenseKey = "";
            for (int vI = 0; vI < vLength; vI++)
            {
                if (aLicenseKey[vI] >= '0' && aLicenseKey[vI] <= '9')
                    vOnlyNumbersLicenseKey = vOnlyNumbersLicenseKey + aLicenseKey[vI];
            }

            // Exactly 16 digits must remain. For example, "1234-5678-9012-3456" passes and becomes
            // "1234 5678 9012 3456", while 15 or 17 digits throw.
            if (vOnlyNumbersLicenseKey.Length != cvLicenseKeyLen)
                throw new ServiceException("InvalidLicenseKey", ServiceExceptionCode.InvalidLicenseKey);

            return $"{vOnlyNumbersLicenseKey.Substring(0, 4)} " +
                   $"{vOnlyNumbersLicenseKey.Substring(4, 4)} " +
                   $"{vOnlyNumbersLicenseKey.Substring(8, 4)} " +
                   $"{vOnlyNumbersLicenseKey.Substring(12, 4)}";
        }
    }
}
