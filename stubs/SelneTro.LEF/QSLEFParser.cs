// Stands in for the vendor's licence-file (LEF) parser and licence download. It accepts no
// licence: ParseLEF always fails, every file counts as blacklisted, no serial matches, no
// feature is granted, and the licence server cannot be reached.
using System;

namespace SelneTro.LEF
{
    public class LEFFeature
    {
        public string Value { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }

    public class QSLEFParser
    {
        public bool ParseLEF(string lef)
        {
            return false;
        }

        public bool IsBlacklisted()
        {
            return true;
        }

        public bool IsSerialOk(string serial)
        {
            return false;
        }

        public LEFFeature GetFeature(string name)
        {
            return null;
        }

        public string GetLEFFromNet(string serial, string version, string userName, string organization)
        {
            throw new InvalidOperationException("The licence server cannot be reached.");
        }
    }
}
