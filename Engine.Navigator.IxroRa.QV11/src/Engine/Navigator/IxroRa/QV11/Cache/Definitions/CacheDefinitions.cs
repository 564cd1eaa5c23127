using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Garvovex.IxroRa11;
using IArrayOfActionItemDef = Garvovex.IxroRa11.IArrayOfActionItemDef;
using IArrayOfChartDimensionDataDef = Garvovex.IxroRa11.IArrayOfChartDimensionDataDef;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr : BaseElement, IFieldAttributes
    {
        private short typeField;

        public DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr()
        {
        }

        void IFieldAttributes.CopyFrom(IFieldAttributes _From)
        {
            throw new NotSupportedException();
        }

        string IFieldAttributes.Dec
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        object IFieldAttributes.Default
        {
            get { throw new NotSupportedException(); }
        }

        string IFieldAttributes.Fmt
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        string IFieldAttributes.Thou
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        int IFieldAttributes.UseThou
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        int IFieldAttributes.nDec
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        short IFieldAttributes.Type
        {
            get { return Type; }
            set { Type = value; }
        }

        /// <remarks/>
        public short Type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    internal class DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttrs :
        CacheArrayOf<DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr, IFieldAttributes>,
        IArrayOfFieldAttributes
    {
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlIncludeAttribute(typeof(DocLayoutSheetObjectPropertiesEx))]
    [XmlIncludeAttribute(typeof(DocLayoutSheetObjectPropertiesExWithoutLayout))]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    public abstract class
        DocLayoutSheetObjectProperties : BaseElement
    {
        protected DocLayoutSheetObjectProperties()
        {
        }

        private System.Boolean dbIsTableField;
        private DocLayoutSheetObjectPropertiesDbGetTableInfo dbGetTableInfoField;

        internal abstract DocLayoutSheetObjectLayout GetLayout();

        internal virtual DocLayoutFrame GetFrame()
        {
            return GetLayout().Frame;
        }

        public System.Boolean DbIsTable
        {
            get
            {
                return dbIsTableField;
            }
            set
            {
                dbIsTableField = value;
            }
        }

        public DocLayoutSheetObjectPropertiesDbGetTableInfo DbGetTableInfo
        {
            get
            {
                return dbGetTableInfoField;
            }
            set
            {
                dbGetTableInfoField = value;
            }
        }
    }

    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlIncludeAttribute(typeof(DocLayoutSheetObjectPropertiesExWithoutLayout))]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    public abstract class DocLayoutSheetObjectPropertiesEx : DocLayoutSheetObjectProperties
    {
        protected DocLayoutSheetObjectPropertiesEx()
        {
        }

        private DocLayoutSheetObjectPropertiesExPrintSettings printSettingsField;

        public DocLayoutSheetObjectPropertiesExPrintSettings PrintSettings
        {
            get
            {
                return printSettingsField;
            }
            set
            {
                printSettingsField = value;
            }
        }
    }

    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    public abstract class DocLayoutSheetObjectPropertiesExWithoutLayout : DocLayoutSheetObjectPropertiesEx
    {
        private DocLayoutFrame frameField;

        internal override DocLayoutFrame GetFrame()
        {
            return Frame;
        }

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return null;
        }

        /// <remarks/>
        public DocLayoutFrame Frame
        {
            get
            {
                return frameField;
            }
            set
            {
                frameField = value;
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal class CacheArrayOf<PhysicalType, ElementType>
        where ElementType : class
    {
        private PhysicalType[] elements;

        public PhysicalType[] Elements
        {
            get
            {
                return elements;
            }
            set
            {
                elements = value;
            }
        }

        public int Count
        {
            get
            {
                return elements.Length;
            }
        }

        public ElementType this[int Index]
        {
            get
            {
                return elements[Index] as ElementType;
            }
        }

        public void Add()
        {
            Array.Resize(ref elements, elements.Length + 1);
        }

        public void Move(int From, int To)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int Index)
        {
            this.elements = this.elements.Take(Index).Concat(this.elements.Skip(Index + 1)).ToArray();
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [SerializableAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    public class DocLayoutFrame : BaseElement
    {
        private DocLayoutIStringExpr nameField;

        private string objectIdField;

        /// <remarks/>
        public DocLayoutIStringExpr Name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        /// <remarks/>
        public string ObjectId
        {
            get
            {
                return objectIdField;
            }
            set
            {
                objectIdField = value;
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    public class BaseElement : MarshalByRefObject, ICloneable
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(DocLayout));

        private static readonly Dictionary<string, int> _sanityMap = new Dictionary<string, int>();

        static CacheDoc currentDoc;

        private CacheDoc doc;

        internal CacheDoc CacheDoc
        {
            get
            {
                return doc;
            }
        }

        protected BaseElement()
        {
            doc = currentDoc;
        }

        internal static DocLayout Deserialize(CacheDoc doc, Stream stream)
        {
            lock (serializer)
            {
                currentDoc = doc;
                try
                {
                    using (var xmlReader = new XmlSanitizingStreamReader(stream))
                    {
                        var obj = (DocLayout)serializer.Deserialize(xmlReader);
                        DocLayout unsanitizedObj = Unsanitize(obj, xmlReader.SanityMap);
                        return unsanitizedObj;
                    }
                }
                finally
                {
                    currentDoc = null;
                }
            }
        }

        public static void Serialize(DocLayout cache, Stream stream)
        {
            DocLayout cacheSanitized;
            lock (serializer)
            {
                cacheSanitized = Sanitizing(cache);
                if (_sanityMap.Count == 0)
                {
                    serializer.Serialize(stream, cacheSanitized);
                    return;
                }
                try
                {
                    UnsanitizeSerialize(cacheSanitized, stream);
                }
                finally
                {
                    // The layout was sanitized in place; its own characters are put back.
                    Unsanitize(cacheSanitized, _sanityMap);
                }
            }
        }

        internal void Init(CacheDoc doc)
        {
            this.doc = doc;
        }

        object ICloneable.Clone()
        {
            // invoke our common clone method
            return this.Copy();
        }

        private static DocLayout Unsanitize(DocLayout doclayout, Dictionary<string, int> sanityMap)
        {
            UnsanitizeRecurse(doclayout, sanityMap, new HashSet<object>());
            return doclayout;
        }

        private static string UnsanitizeString(string str, Dictionary<string, int> sanityMap)
        {
            return sanityMap.Aggregate(str, (aggr, map) => aggr.Replace(map.Key, ((char)map.Value).ToString(CultureInfo.InvariantCulture)));
        }

        private static void UnsanitizeRecurse(object obj, Dictionary<string, int> sanityMap, HashSet<object> visited)
        {
            if (obj == null)
            {
                return;
            }

            if (visited.Contains(obj))
            {
                return;
            }

            visited.Add(obj);

            Type type = obj.GetType();
            foreach (PropertyInfo prop in type.GetProperties())
            {
                try
                {
                    if (prop.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    var val = prop.GetValue(obj, null);
                    if (val == null)
                    {
                        continue;
                    }

                    var str = val as string;
                    if (str != null)
                    {
                        prop.SetValue(obj, UnsanitizeString(str, sanityMap));
                        continue;
                    }

                    var strs = val as string[];
                    if (strs != null)
                    {
                        prop.SetValue(obj, strs.Select(s => UnsanitizeString(s, sanityMap)).ToArray());
                        continue;
                    }

                    List<string> strl = val.GetType() == typeof(List<string>) ? val as List<string> : null;
                    if (strl != null)
                    {
                        prop.SetValue(obj, strl.Select(s => UnsanitizeString(s, sanityMap)).ToList());
                        continue;
                    }

                    var collection = val as System.Collections.IEnumerable;
                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            if (!(item is string))
                            {
                                UnsanitizeRecurse(item, sanityMap, visited);
                            }
                        }
                        continue;
                    }

                    UnsanitizeRecurse(val, sanityMap, visited);
                }
                catch
                {
                    // just pretend this never happened
                }
            }
        }

        private static DocLayout Sanitizing(DocLayout doclayout)
        {
            SanitizingRecurse(doclayout, new HashSet<object>());
            return doclayout;
        }

        private static void SanitizingRecurse(object obj, HashSet<object> visited)
        {
            if (obj == null)
            {
                return;
            }

            if (visited.Contains(obj))
            {
                return;
            }

            visited.Add(obj);
            Type type = obj.GetType();

            foreach (PropertyInfo prop in type.GetProperties())
            {
                try
                {
                    if (prop.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    var val = prop.GetValue(obj, null);
                    if (val == null)
                    {
                        continue;
                    }

                    var str = val as string;
                    if (str != null)
                    {
                        var sanitizedString = SanitizeString(str);
                        if (sanitizedString != str)
                        {
                            prop.SetValue(obj, sanitizedString);
                        }
                        continue;
                    }

                    var strs = val as string[];
                    if (strs != null)
                    {
                        var array = strs.Select(SanitizeString).ToArray();
                        if (!strs.SequenceEqual(array))
                        {
                            prop.SetValue(obj, array);
                        }
                        continue;
                    }

                    List<string> strl = val.GetType() == typeof(List<string>) ? val as List<string> : null;
                    if (strl != null)
                    {
                        var list = strl.Select(SanitizeString).ToList();
                        if (!strl.SequenceEqual(list))
                        {
                            prop.SetValue(obj, list);
                        }
                        continue;
                    }

                    var collection = val as System.Collections.IEnumerable;
                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            if (!(item is string))
                            {
                                SanitizingRecurse(item, visited);
                            }
                        }
                        continue;
                    }

                    SanitizingRecurse(prop.GetValue(obj, null), visited);
                }
                catch
                {
                    // just pretend this never happened
                }
            }
        }

        private static string SanitizeString(string str)
        {
            var sanitizedStr = str.Aggregate("", (aggr, nextCharacter) =>
            {
                if (!CheckLegalXmlChar.IsLegalXmlChar(nextCharacter))
                {
                    var key = Guid.NewGuid().ToString();
                    _sanityMap.Add(key, Convert.ToInt32(nextCharacter));
                    return aggr + key;
                }

                return aggr + nextCharacter;
            });
            return sanitizedStr;
        }

        public static void UnsanitizeSerialize(DocLayout cacheSanitized, Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, cacheSanitized);
                ms.Position = 0;

                using (var sr = new StreamReader(ms))
                using (var sw = new StreamWriter(stream, new UTF8Encoding(false, true), 1024, true))
                {
                    var txt = sr.ReadToEnd();
                    foreach (var map in _sanityMap)
                    {
                        txt = txt.Replace(map.Key, ((char)map.Value).ToString(CultureInfo.InvariantCulture));
                    }
                    sw.Write(txt);
                }
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [SerializableAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    public class
        DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties : DocLayoutSheetObjectPropertiesExWithoutLayout,
        Garvovex.IxroRa11.IContainerProperties
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolContainerPropertiesContainerItemDef[]
            containedObjectsField;

        Garvovex.IxroRa11.IArrayOfContainerItemDef Garvovex.IxroRa11.IContainerProperties.ContainedObjects
        {
            get { return new ArrayOfContainerItemDef {Elements = ContainedObjects}; }
        }

        void Garvovex.IxroRa11.IContainerProperties.CopyFrom(Garvovex.IxroRa11.IContainerProperties _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IContainerProperties.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IFrame Garvovex.IxroRa11.IContainerProperties.Frame
        {
            get { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IContainerProperties.GridCellSpacing
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IContainerProperties.GridColumns
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.IContainerProperties.GridHorizontalDividers
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IContainerProperties.GridRows
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.IContainerProperties.GridVerticalDividers
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IContainerProperties.Mode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IPrinterOptions Garvovex.IxroRa11.IContainerProperties.PrintSettings
        {
            get { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IContainerProperties.ShowObjectTypeIcons
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IContainerProperties.SingleObjectActiveIndex
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IContainerProperties.SingleObjectMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IContainerProperties.SingleObjectStyle
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IContainerProperties.TabColor
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IContainerProperties.TextColor
        {
            get { throw new System.NotSupportedException(); }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("ContainerItemDef", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolContainerPropertiesContainerItemDef[] ContainedObjects
        {
            get
            {
                return containedObjectsField;
            }
            set
            {
                containedObjectsField = value;
            }
        }

        private class
            ArrayOfContainerItemDef : CacheArrayOf<
                DocLayoutAllPropertiesDocInternalsObjectPoolContainerPropertiesContainerItemDef, IContainerItemDef>,
            IArrayOfContainerItemDef
        {
            void IArrayOfContainerItemDef.CopyFrom(IArrayOfContainerItemDef _From)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [SerializableAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    public class
        DocLayoutAllPropertiesDocInternalsObjectPoolContainerPropertiesContainerItemDef : BaseElement,
        IContainerItemDef
    {
        private FrameParentDef defField;

        void IContainerItemDef.CopyFrom(IContainerItemDef _From)
        {
            throw new System.NotSupportedException();
        }

        object IContainerItemDef.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        IStringValue IContainerItemDef.Text
        {
            get { throw new System.NotSupportedException(); }
        }

        string IContainerItemDef.Id_OBSOLETE
        {
            get { return Def.ObjectId; }
            set { throw new System.NotSupportedException(); }
        }

        IFrameParentDef IContainerItemDef.Def => Def;

        /// <remarks/>
        public FrameParentDef Def
        {
            get
            {
                return defField;
            }
            set
            {
                defField = value;
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [SerializableAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    public class
        DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties : DocLayoutSheetObjectPropertiesEx,
        ICurrentSelectionProperties
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionPropertiesLayout layoutField;

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return Layout;
        }

        void ICurrentSelectionProperties.CopyFrom(ICurrentSelectionProperties _From)
        {
            throw new System.NotSupportedException();
        }

        object ICurrentSelectionProperties.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        ICurrentSelectionLayout ICurrentSelectionProperties.Layout
        {
            get { throw new System.NotSupportedException(); }
        }

        IArrayOfActionItemDef ICurrentSelectionProperties.OnSelectActionItems
        {
            get { throw new System.NotSupportedException(); }
        }

        IPrinterOptions ICurrentSelectionProperties.PrintSettings
        {
            get { throw new System.NotSupportedException(); }
        }

        IStringExpr ICurrentSelectionProperties.Title
        {
            get { throw new System.NotSupportedException(); }
        }

        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionPropertiesLayout Layout
        {
            get
            {
                return layoutField;
            }
            set
            {
                layoutField = value;
            }
        }
    }
}

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [SerializableAttribute]
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    public class
        DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties : DocLayoutSheetObjectPropertiesEx,
        IGraphProperties
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayout graphLayoutField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDef[] dimensionsField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesTableProperties tablePropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData[
            ][] expressionsField;

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return GraphLayout;
        }

        IArrayOfActionItemDef IGraphProperties.ActionItems
        {
            get { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.Cacheable
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        IChartProperties IGraphProperties.ChartProperties
        {
            get { throw new System.NotSupportedException(); }
        }

        void IGraphProperties.CopyFrom(IGraphProperties _From)
        {
            throw new System.NotSupportedException();
        }

        object IGraphProperties.CycleExpPos_OBSOLETE
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object IGraphProperties.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.Detached
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        IArrayOfChartDimensionDataDef IGraphProperties.Dimensions
        {
            get
            {
                return
                    new DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefIArrayOfChartDimensionDataDef
                    {
                        Elements = Dimensions
                    };
            }
        }

        IValueExpr IGraphProperties.EvaluationCondition
        {
            get { throw new System.NotSupportedException(); }
        }

        IArrayOfArrayOfMainExpressionData IGraphProperties.Expressions
        {
            get
            {
                return
                    new DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataIArrayOfArrayOfMainExpressionData
                    {
                        Elements = this.Expressions
                    };
            }
        }

        IGraphLayout IGraphProperties.GraphLayout
        {
            get { return GraphLayout; }
        }

        ICalculationLimits IGraphProperties.Memory
        {
            get { throw new System.NotSupportedException(); }
        }

        IArrayOfActionItemDef IGraphProperties.OnSelectActionItems
        {
            get { throw new System.NotSupportedException(); }
        }

        IPrinterOptions IGraphProperties.PrintSettings
        {
            get { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.ReadOnly
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.ShowNumbersOnBarsZeroValues
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short IGraphProperties.SortByYValue
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.SuppressMissing
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool IGraphProperties.SuppressZero
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        ITableProperties IGraphProperties.TableProperties
        {
            get { return TableProperties; }
        }

        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayout GraphLayout
        {
            get
            {
                return graphLayoutField;
            }
            set
            {
                graphLayoutField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("ChartDimensionDataDef", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDef[] Dimensions
        {
            get
            {
                return dimensionsField;
            }
            set
            {
                dimensionsField = value;
            }
        }

        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesTableProperties TableProperties
        {
            get
            {
                return tablePropertiesField;
            }
            set
            {
                tablePropertiesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("ArrayOfMainExpressionData", IsNullable = false)]
        [XmlArrayItemAttribute("MainExpressionData", IsNullable = false, NestingLevel = 1)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData[
            ][] Expressions
        {
            get
            {
                return expressionsField;
            }
            set
            {
                expressionsField = value;
            }
        }
    }
}
