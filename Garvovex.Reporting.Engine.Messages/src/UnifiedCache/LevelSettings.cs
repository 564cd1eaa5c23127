/*
 * Holds a level's field entities, copying the array on both set and get. Null reads back as an
 * empty array, so callers never see null.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class LevelSettings : Settings
    {
        private Entity[] _fields;

        public Entity[] Fields
        {
            get
            {
                if (_fields == null) return new Entity[0];
                return (Entity[]) _fields.Clone();
            }
            set => _fields = value != null ? (Entity[]) value.Clone() : null;
        }
    }
}
