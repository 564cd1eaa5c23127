/*
 * Output settings with an output format name and an open-ended property bag. The bag starts empty,
 * and subclasses read its keys, such as the quality entry.
 */
using System.Collections.Generic;
using Garvovex.Printing.Producer;

namespace Garvovex.Reporting.Engine.Messages
{
    public class ReportOutputSettings : OutputSettings
    {
        public string OutputFormat { get; set; }

        public Dictionary<string, object> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        private Dictionary<string, object> _properties = new Dictionary<string, object>();
    }
}
