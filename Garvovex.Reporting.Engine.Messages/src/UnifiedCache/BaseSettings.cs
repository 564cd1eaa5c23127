/*
 * Settings type hierarchy: cell settings carry no data, while column settings add a value type, an
 * index and optional custom properties, which are left out of JSON when null.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public abstract class BaseSettings {
        protected BaseSettings() {}
    }

    public sealed class CellSettings : BaseSettings {
        public CellSettings() : base() {}
    }
    
    public abstract class Settings : BaseSettings {
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CustomProperties CustomProperties { get; set; }

        protected Settings() {}
    }

    public sealed class ColumnSettings : Settings {
        public ValueType ValueType { get; set; }

        public int Index { get; set; }

        public ColumnSettings() : base() {}
    }
}
