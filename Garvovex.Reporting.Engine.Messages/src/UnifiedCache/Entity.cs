/*
 * Describes one cached entity: an id, fallback names, and one optional settings object per kind,
 * where the kinds it has are the settings that are set. GetEntityType turns the non-null settings
 * into EntityType flags. GetSubEntities gathers the columns of a table and the fields of a level.
 * GetAllCustomProperties collects the non-empty custom property sets, and ToString writes the
 * entity as JSON without nulls or default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public class Entity
    {
        private string _name;

        private string _label;

        public string Id { get; set; }

        /// <summary>
        /// Falls back to Id when no name was set. Label in turn falls back to Name, so Label reads
        /// as Id when neither name nor label is set.
        /// </summary>
        public string Name
        {
            get { return _name ?? Id; }
            set { _name = value; }
        }

        public string Label
        {
            get { return _label ?? Name; }
            set { _label = value; }
        }

        public bool IsSystem { get; set; }

        public CellSettings CellSettings { get; set; }

        public ColumnSettings ColumnSettings { get; set; }

        public DirectExportSettings DirectExportSettings { get; set; }

        public FieldSettings FieldSettings { get; set; }

        public ImageSettings ImageSettings { get; set; }

        public LevelSettings LevelSettings { get; set; }

        public LevelFieldSettings LevelFieldSettings { get; set; }

        public TableSettings TableSettings { get; set; }

        public TitleSettings TitleSettings { get; set; }

        public VariableSettings VariableSettings { get; set; }

        /// <summary>
        /// Each non-null settings object adds its flag, so an entity can carry several kinds at
        /// once. Example: with TableSettings and TitleSettings set, the result is Table | Title;
        /// with none set, it is None. CustomLevel and Formula never come from this method.
        /// </summary>
        public EntityType GetEntityType()
        {
            Func<BaseSettings, EntityType, EntityType> testSettings = (settings, entityType) => settings != null ? entityType : EntityType.None;

            return
                testSettings(CellSettings, EntityType.Cell) |
                testSettings(ColumnSettings, EntityType.Column) |
                testSettings(DirectExportSettings, EntityType.DirectExport) |
                testSettings(FieldSettings, EntityType.Field) |
                testSettings(ImageSettings, EntityType.Image) |
                testSettings(LevelFieldSettings, EntityType.LevelField) |
                testSettings(LevelSettings, EntityType.Level) |
                testSettings(TableSettings, EntityType.Table) |
                testSettings(TitleSettings, EntityType.Title) |
                testSettings(VariableSettings, EntityType.Variable);
        }

        public IEnumerable<Entity> GetSubEntities()
        {
            // Missing settings count as empty arrays. Union drops duplicates by default equality,
            // which for Entity means the same instance, so a shared object appears once.
            IEnumerable<Entity> subEntities = (TableSettings != null ? TableSettings.Columns : new Entity[0]).Union(LevelSettings != null ? LevelSettings.Fields : new Entity[0]);

            return subEntities;
        }

        public IEnumerable<CustomProperties> GetAllCustomProperties()
        {
            // OfType drops null settings and those that are not Settings, such as FieldSettings,
            // TitleSettings and VariableSettings, which derive only from BaseSettings. After that,
            // only property sets with at least one entry pass.
            return
                new BaseSettings[]
                    {
                        CellSettings,
                        ColumnSettings,
                        DirectExportSettings,
                        FieldSettings,
                        ImageSettings,
                        LevelSettings,
                        LevelFieldSettings,
                        TableSettings,
                        TitleSettings,
                        VariableSettings
                    }
                    .OfType<Settings>()
                    .NotNull(s => s.CustomProperties)
                    .Where(cs => cs.Count > 0);
        }

        public override string ToString()
        {
            // Ignoring nulls and defaults keeps the text short, so unset settings and false flags
            // don't appear.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore});
        }
    }
}
