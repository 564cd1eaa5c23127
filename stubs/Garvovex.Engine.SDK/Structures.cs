// Stands in for the property structures of the SelneTro engine .NET SDK (Garvovex.Engine): JSON
// property trees (q-prefixed keys) with typed views over them, as the navigator plug-in reads and
// writes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Garvovex.Engine
{
    public class AbstractStructure
    {
        internal JObject Json;

        public AbstractStructure() { Json = new JObject(); }

        internal static T Wrap<T>(JToken token) where T : AbstractStructure, new()
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            return new T { Json = (JObject)token };
        }

        internal T Sub<T>(string key) where T : AbstractStructure, new() => Wrap<T>(Json[key]);

        internal void SetSub(string key, AbstractStructure value)
        {
            if (value == null) Json.Remove(key); else Json[key] = value.Json;
        }

        internal string Str(string key) => Json[key]?.Type == JTokenType.Null ? null : (string)Json[key];

        internal IEnumerable<T> List<T>(string key) where T : AbstractStructure, new()
            => (Json[key] as JArray ?? new JArray()).Select(Wrap<T>).ToList();

        internal IEnumerable<string> Strings(string key)
            => (Json[key] as JArray ?? new JArray()).Select(t => (string)t).ToList();

        public T Get<T>(string key)
        {
            var token = Json[key];
            if (token == null || token.Type == JTokenType.Null) return default(T);
            if (typeof(T) == typeof(StringExpressionContainer) && token.Type == JTokenType.String)
                return (T)(object)(StringExpressionContainer)(string)token;
            if (typeof(AbstractStructure).IsAssignableFrom(typeof(T)))
            {
                var s = (AbstractStructure)Activator.CreateInstance(typeof(T));
                s.Json = (JObject)token;
                return (T)(object)s;
            }
            return token.ToObject<T>();
        }

        public void Set<T>(string key, T value)
        {
            if (value is AbstractStructure s) Json[key] = s.Json;
            else Json[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public T As<T>() where T : AbstractStructure, new() => new T { Json = Json };

        public T CloneAs<T>() where T : AbstractStructure, new() => new T { Json = (JObject)Json.DeepClone() };

        public T CloneSubstructureAs<T>(string path) where T : AbstractStructure, new()
        {
            JToken token = Json;
            foreach (var part in path.Split('/').Where(p => p.Length > 0))
                token = token?[part];
            return token is JObject o ? new T { Json = (JObject)o.DeepClone() } : null;
        }

        public override string ToString() => Json.ToString();
    }

    public class NxInfo : AbstractStructure
    {
        public string Id { get => Str("qId"); set => Json["qId"] = value; }
        public string Type { get => Str("qType"); set => Json["qType"] = value; }
    }

    public class NxMetaDef : AbstractStructure
    {
        public string Title { get => Str("title"); set => Json["title"] = value; }
        public IEnumerable<string> Tags => Strings("tags");
    }

    public class GenericObjectProperties : AbstractStructure
    {
        public NxInfo Info { get => Sub<NxInfo>("qInfo"); set => SetSub("qInfo", value); }
        public NxMetaDef MetaDef => Sub<NxMetaDef>("qMetaDef");
        public GenericObjectEntry ExtendsObject => Sub<GenericObjectEntry>("qExtendsObject");
    }

    public class GenericObjectEntry : AbstractStructure
    {
        public GenericObjectProperties Properties => Sub<GenericObjectProperties>("qProperty");
    }

    public class MasterObjectProperties : GenericObjectProperties { }

    public class StringExpression : AbstractStructure
    {
        public string Expr { get => Str("qExpr"); set => Json["qExpr"] = value; }
    }

    public class StringExpressionContainer : AbstractStructure
    {
        internal string Text;

        public StringExpression StringExpression => Text != null ? null : Sub<StringExpression>("qStringExpression");

        // The literal text of a label that is not an expression.
        public string v => Text ?? Str("qv");

        public static implicit operator string(StringExpressionContainer container)
            => container == null ? null : container.v ?? container.StringExpression?.Expr;

        public static implicit operator StringExpressionContainer(string text)
            => text == null ? null : new StringExpressionContainer { Text = text };
    }

    public class NxFieldDef : AbstractStructure
    {
        public IEnumerable<string> FieldDefs => Strings("qFieldDefs");
        public IEnumerable<string> FieldLabels => Strings("qFieldLabels");
        public IEnumerable<string> GroupFieldDefs => Strings("qGroupFieldDefs");
        public RepresentationDimension Representation => Sub<RepresentationDimension>("representation");
    }

    public class NxLibraryMeasureDef : AbstractStructure
    {
        public string Def { get => Str("qDef"); set => Json["qDef"] = value; }
        public string Label { get => Str("qLabel"); set => Json["qLabel"] = value; }
        public IEnumerable<string> Tags => Strings("qTags");
    }

    public enum RepresentationDimensionType { Text, Url, UrlTagged, Image }

    public class RepresentationDimension : AbstractStructure
    {
        public RepresentationDimensionType Type
            => Enum.TryParse(Str("type"), true, out RepresentationDimensionType t) ? t : RepresentationDimensionType.Text;
        public string UrlLabel => Str("urlLabel");
    }

    public enum OtherMode { OTHER_OFF, OTHER_COUNTED, OTHER_ABS_LIMITED, OTHER_ABS_ACC_TARGET, OTHER_REL_LIMITED, OTHER_REL_ACC_TARGET }

    public class OtherTotalSpecProp : AbstractStructure
    {
        public OtherMode OtherMode => Enum.TryParse(Str("qOtherMode"), out OtherMode m) ? m : OtherMode.OTHER_OFF;
    }

    public enum AttrId { Background, ForeColor }

    public class NxAttrExprDef : AbstractStructure
    {
        public string Expression => Str("qExpression");
        public string Id => Str("id");
    }

    public class HyperCubeAttrExprDef : NxAttrExprDef
    {
        public new AttrId Id => Enum.TryParse(Str("id"), true, out AttrId id) ? id : AttrId.Background;
    }

    public interface INxDimension
    {
        string LibraryId { get; }
        NxFieldDef Def { get; }
        OtherTotalSpecProp OtherTotalSpec { get; }
        StringExpressionContainer OtherLabel { get; set; }
        IEnumerable<NxAttrExprDef> AttributeExpressions { get; }
    }

    public interface INxMeasure
    {
        string LibraryId { get; }
        NxLibraryMeasureDef Def { get; }
        IEnumerable<NxAttrExprDef> AttributeExpressions { get; }
    }

    public class NxDimension : AbstractStructure, INxDimension
    {
        public string LibraryId => Str("qLibraryId");
        public NxFieldDef Def => Sub<NxFieldDef>("qDef");
        public OtherTotalSpecProp OtherTotalSpec => Sub<OtherTotalSpecProp>("qOtherTotalSpec") ?? new OtherTotalSpecProp();
        public StringExpressionContainer OtherLabel
        {
            get => Json["qOtherLabel"] is JObject o ? new StringExpressionContainer { Json = o } : (StringExpressionContainer)(string)Json["qOtherLabel"];
            set => Json["qOtherLabel"] = new JObject { ["qv"] = (string)value };
        }
        public IEnumerable<NxAttrExprDef> AttributeExpressions => List<NxAttrExprDef>("qAttributeExpressions");
    }

    public class NxMeasure : AbstractStructure, INxMeasure
    {
        public string LibraryId => Str("qLibraryId");
        public NxLibraryMeasureDef Def => Sub<NxLibraryMeasureDef>("qDef");
        public IEnumerable<NxAttrExprDef> AttributeExpressions => List<NxAttrExprDef>("qAttributeExpressions");
    }

    public enum NxHypercubeMode { DATA_MODE_STRAIGHT, DATA_MODE_PIVOT, DATA_MODE_PIVOT_STACK }

    public class HyperCubeDef : AbstractStructure
    {
        public IEnumerable<INxDimension> Dimensions => List<NxDimension>("qDimensions");
        public IEnumerable<INxMeasure> Measures => List<NxMeasure>("qMeasures");
        public NxHypercubeMode Mode
        {
            get => Enum.TryParse(Str("qMode"), out NxHypercubeMode m) ? m : NxHypercubeMode.DATA_MODE_STRAIGHT;
            set => Json["qMode"] = value.ToString();
        }
        public IEnumerable<NxPage> InitialDataFetch
        {
            get => Json["qInitialDataFetch"]?.ToObject<List<NxPage>>();
            set => Json["qInitialDataFetch"] = value == null ? null : JArray.FromObject(value);
        }
        // An empty or missing order is the cube's own order.
        public IEnumerable<int> ColumnOrder => Json["qColumnOrder"] is JArray a && a.Count > 0
            ? a.Select(t => (int)t).ToList()
            : Enumerable.Range(0, Dimensions.Count() + Measures.Count()).ToList();
    }

    public class TableHyperCubeDef : HyperCubeDef { }

    public class DimensionProperties : GenericObjectProperties
    {
        public NxFieldDef Dim => Sub<NxFieldDef>("qDim");
    }

    public class MeasureProperties : GenericObjectProperties
    {
        public NxLibraryMeasureDef Measure => Sub<NxLibraryMeasureDef>("qMeasure");
    }

    public class GenericVariableProperties : GenericObjectProperties
    {
        public string Name => Str("qName");
        public string Definition => Str("qDefinition");
    }

    public class SheetCell : AbstractStructure
    {
        public string Name => Str("name");
        public int Col => (int?)Json["col"] ?? 0;
        public int Row => (int?)Json["row"] ?? 0;
        public int Colspan => (int?)Json["colspan"] ?? 1;
        public int Rowspan => (int?)Json["rowspan"] ?? 1;
    }
}
