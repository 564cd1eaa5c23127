/*
 * Holds a table's column entities, copying the array on both set and get. Null reads back as an
 * empty array, which GetSubEntities relies on when it calls Union.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class TableSettings : Settings
    {
        private Entity[] _columns;

        public Entity[] Columns
        {
            get
            {
                if (_columns == null) return new Entity[0];
                return (Entity[]) _columns.Clone();
            }
            set => _columns = value != null ? (Entity[]) value.Clone() : null;
        }
    }
}
