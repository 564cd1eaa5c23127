using System.Linq;

namespace Engine.Reporting.Legacy.DataAdapters {
    internal abstract partial class SpecializedDataCursor<TDataObj, TDataService, TContentNode> {
        /// <summary>
        /// The nodes of the level the cursor currently follows.
        /// </summary>
        public TContentNode[] LevelNodes => GetCurrentStepNodes().ToArray();
    }
}
