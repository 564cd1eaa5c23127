// Stands in for the client-side lists, sheets and visualization classes of the SelneTro engine
// .NET SDK (SelneTro.Client, SelneTro.Client.Visualizations), read from the stand-in data.
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Engine;
using Newtonsoft.Json.Linq;

namespace SelneTro.Client
{
    public class ObjectInfo { public string Id { get; set; } public string Type { get; set; } }

    public class VariableObjectViewListContainer
    {
        public string Name { get; set; }
        public string Definition { get; set; }
        public bool IsConfig { get; set; }
        public bool IsReserved { get; set; }
        public ObjectInfo Info { get; set; }
    }

    public interface IVariableList { IEnumerable<VariableObjectViewListContainer> Items { get; } }

    internal class VariableList : IVariableList
    {
        readonly AppData _data;
        public VariableList(AppData data) { _data = data; }

        public IEnumerable<VariableObjectViewListContainer> Items
            => _data.Items("variables").Select(v => new VariableObjectViewListContainer
            {
                Name = (string)v["name"],
                Definition = (string)v["definition"],
                IsConfig = (bool?)v["isConfig"] ?? false,
                IsReserved = (bool?)v["isReserved"] ?? false,
                Info = new ObjectInfo { Id = (string)v["id"] ?? (string)v["name"], Type = "variable" },
            }).ToList();
    }

    public class FieldListDef { public bool ShowHidden { get; set; } }

    public class FieldListProperties { public FieldListDef FieldListDef { get; } = new FieldListDef(); }

    public interface IFieldList
    {
        IEnumerable<NxFieldDescription> Items { get; }
        IDisposable SuspendedLayout { get; }
        FieldListProperties Properties { get; }
    }

    internal class FieldList : IFieldList
    {
        readonly AppData _data;
        public FieldList(AppData data) { _data = data; }

        public FieldListProperties Properties { get; } = new FieldListProperties();

        // Hidden ($-prefixed) fields are listed only once ShowHidden is set.
        public IEnumerable<NxFieldDescription> Items
            => _data.FieldNames.Where(n => Properties.FieldListDef.ShowHidden || !n.StartsWith("$"))
                .Select(n => new NxFieldDescription { Name = n, IsSystem = n.StartsWith("$") }).ToList();

        /// <summary>
        /// Disposing this layout does nothing in this stub. In the SDK, change notifications stay
        /// suspended until it is disposed.
        /// </summary>
        public IDisposable SuspendedLayout => new Layout();

        class Layout : IDisposable { public void Dispose() { } }
    }

    public class SheetListData { public string Title { get; set; } }

    public class SheetListItem
    {
        public ObjectInfo Info { get; set; }
        public SheetListData Data { get; set; }
    }

    public interface ISheetList { IEnumerable<SheetListItem> Items { get; } }

    internal class SheetList : ISheetList
    {
        readonly AppData _data;
        public SheetList(AppData data) { _data = data; }

        public IEnumerable<SheetListItem> Items
            => _data.Items("sheets").Select(s => new SheetListItem
            {
                Info = new ObjectInfo { Id = (string)s["id"], Type = "sheet" },
                Data = new SheetListData { Title = (string)s["title"] },
            }).ToList();
    }

    public class SheetProperties : GenericObjectProperties
    {
        public IEnumerable<SheetCell> Cells => List<SheetCell>("cells");
        public int Columns => (int?)Json["columns"] ?? 24;
        public int Rows => (int?)Json["rows"] ?? 12;
    }

    public class MetaAttributes { public string Title { get; set; } }

    public interface ISheet : IGenericObject
    {
        new SheetProperties Properties { get; }
        MetaAttributes MetaAttributes { get; }
        IEnumerable<IGenericObject> Children { get; }
        IEnumerable<ObjectInfo> GetChildInfos();
    }

    public class Sheet : GenericObject, ISheet
    {
        public new SheetProperties Properties => base.Properties.As<SheetProperties>();
        public MetaAttributes MetaAttributes => new MetaAttributes { Title = Properties.MetaDef?.Title };

        public IEnumerable<ObjectInfo> GetChildInfos()
            => Properties.Cells.Select(c => OwnerApp.GetGenericObject(c.Name)).Where(o => o != null)
                .Select(o => new ObjectInfo { Id = o.Id, Type = o.Info.Type }).ToList();

        public IEnumerable<IGenericObject> Children => Properties.Cells.Select(c => (IGenericObject)OwnerApp.GetGenericObject(c.Name)).ToList();
    }
}

namespace SelneTro.Client.Visualizations
{
    public class VisualizationBaseProperties : GenericObjectProperties
    {
        public StringExpressionContainer Title
        {
            get
            {
                var t = Json["title"];
                if (t == null || t.Type == JTokenType.Null) return null;
                return t is JObject o ? new StringExpressionContainer { Json = o } : (StringExpressionContainer)(string)t;
            }
        }
    }

    public interface IVisualizationBase : IGenericObject { }

    public class VisualizationBase : GenericObject, IVisualizationBase
    {
        public new VisualizationBaseProperties Properties => base.Properties.As<VisualizationBaseProperties>();
    }

    public class TableProperties : VisualizationBaseProperties
    {
        public TableHyperCubeDef HyperCubeDef => Sub<TableHyperCubeDef>("qHyperCubeDef");
    }

    public interface ITable : IVisualizationBase
    {
        new TableProperties Properties { get; }
        IEnumerable<int> ColumnOrder { get; }
        HyperCubePager HyperCubePager { get; }
    }

    public class Table : VisualizationBase, ITable
    {
        public new TableProperties Properties => base.Properties.As<TableProperties>();
        public IEnumerable<int> ColumnOrder => Properties.HyperCubeDef?.ColumnOrder;
        public HyperCubePager HyperCubePager => GetAllHyperCubePagers().FirstOrDefault();
    }

    public class Barchart : VisualizationBase { }
    public class Combochart : VisualizationBase { }
    public class Filterpane : VisualizationBase { }
    public class Gauge : VisualizationBase { }
    public class Kpi : VisualizationBase { }
    public class Linechart : VisualizationBase { }
    public class Listbox : VisualizationBase { }
    public class Map : VisualizationBase { }
    public class Piechart : VisualizationBase { }
    public class Pivottable : VisualizationBase { }
    public class Scatterplot : VisualizationBase { }
    public class TextImage : VisualizationBase { }
    public class Treemap : VisualizationBase { }
    public class Widget : VisualizationBase { }
}
