/*
 * Base for property settings; both hooks return null here, so CustomProperty falls back to its
 * stored Type and to PropertyKind.Default.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public abstract class CustomPropertySettings {
        public virtual PropertyType? GetPropertyType() {
            return null;
        }

        public virtual PropertyKind? GetPropertyKind() {
            return null;
        }

        protected CustomPropertySettings() {
        }
    }
}
