/*
 * Makes a graphical object's show condition controllable through a shared visibility variable. The
 * private constructor builds a caching property over the object's show settings. That property
 * reads the always flag and the expression, and treats them as managed when they match a generated
 * Pick pattern. Switching to managed rewrites the expression to check this object's, its
 * children's and its parents' hide tickets, and keeps the old condition as one branch.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garvovex;
using Garvovex.IxroRa11;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using static System.FormattableString;

namespace Engine.Navigator.IxroRa.QV11 {
    internal abstract class IxroRaGraphicalObject<TGraphicalObjectProperties> : IxroRaGraphicalObject where TGraphicalObjectProperties : INPGraphicalObjectProperties {

        #region Fields --------------------------------------------------------

        /// <summary>
        /// Cached show state. Managed means the stored expression is the generated one.
        /// </summary>
        private readonly IReadWriteProperty<IxroRaObjectHide> _show;

        #endregion

        protected abstract TGraphicalObjectProperties GetGraphicalObjectProperties();

        private IxroRaGraphicalObject(IxroRaDocument ixroRaDocument, char objectPrefix, string id, string objectId, string trueIxroraObjectId, bool normalizeIxroRaObjectId) : base(ixroRaDocument, objectPrefix, id, objectId, trueIxroraObjectId, normalizeIxroRaObjectId) {
            var _show = IxroRaCachingProperty.New(
                GetGraphicalObjectProperties,
                prop =>
                {
                    var s = prop.Show;
                    return new
                    {
                        always = s.Always,
                        condition = s.Expression.v
                    };
                }, show =>
                {
                    // Only a non-always expression with the generated prefix and suffix counts as
                    // managed. The expression built below has exactly that shape, so after a write
                    // it reads back as Managed.
                    if (show.always || !show.condition.StartsWith("=$(=Pick( 1 - 1 * (") ||
                        !show.condition.EndsWith(", 1 ))"))
                    {
                        return IxroRaObjectHide.Unmaneged;
                    }
                    return IxroRaObjectHide.Managed;
                }, (@new, cur, initial, map) =>
                {
                    var initialState = initial();

                    // Going back to unmanaged restores the settings captured as initial instead of
                    // building anything.
                    if (@new == IxroRaObjectHide.Unmaneged)
                    {
                        return initialState;
                    }
                    var oid = Id;

                    //Get all Children Visibility Tickets directly or indirectly generated from parent's Expression
                    var childrenObjectIdsTask = this is IParent iparent
                        ? iparent.AllChildren.GetValueAsync().ContinueWith(allChildrenTask => (new[] {
                                HideTicketId
                            })
                            .Union(allChildrenTask.Result.Cast<IChild>()
                                .Where(c =>
                                    c.Parents.PropertyCache.GetCache().Contains(oid))
                                .OfType<IGraphicalObject>().Select(c => c.HideTicketId).Sort()).ToArray())
                        : Task.FromResult(new[] { HideTicketId, Document.VisibilityManager.GetExclusiveVisibilityTicketId(this) });

                    //Get all Parents Visibility Tickets including Object Parent and Branch Parents recursively
                    var parentsObjectIdsTask = this is IChild ichild
                        ? ichild.AllParents.PropertyCache.GetCacheAsync().ContinueWith(allParentsTask => (new[] {
                                Document.VisibilityManager.DefaultVisibilityTicketId
                            })
                            .Union(allParentsTask.Result.AsParallel().SelectMany(parents => parents).Distinct()
                                .Select(Document.GetObject).OfType<IGraphicalObject>().Select(p => p.HideTicketId).Sort()).ToArray())
                        : Task.FromResult(new[] { Document.VisibilityManager.DefaultVisibilityTicketId });

                    // Each ticket list becomes "0" plus one " or Index(variable,';id;')" term per
                    // id, so tickets A and B give 0 or Index(v,';A;') or Index(v,';B;'). For a
                    // parent, the children list holds its own ticket plus those of children that
                    // list this Id among their parents.
                    var childrenExpression = childrenObjectIdsTask.ContinueWith(t => t.Result.Aggregate(new StringBuilder("0"), (sb, iid) => sb.AppendFormat(" or Index({0},';{1};')", Document.VisibilityManager.Variable.IxroRaObjectId, iid)).ToString());
                    // Both branches of the parents list include the default ticket, so an object
                    // with no parents still matches it.
                    var parentsExpression = parentsObjectIdsTask.ContinueWith(t => t.Result.Aggregate(new StringBuilder("0"), (sb, iid) => sb.AppendFormat(" or Index({0},';{1};')", Document.VisibilityManager.Variable.IxroRaObjectId, iid)).ToString());

                    // The previous condition survives as a Pick branch. An always-shown object
                    // contributes '=1'.
                    var objectWhenExpression = initialState.always ? "'=1'" : IxroRaHelper.QuoteExpression(initialState.condition, true);

                    // Reading Result blocks until both ticket lookups finish. The index is 1 minus
                    // the children term minus twice the parents term. If each term yields 0 or -1,
                    // no match picks 0, a children-only match picks 1, a parents-only match picks
                    // the original condition, and both pick 1.
                    var showConditionExpression = Invariant($"=$(=Pick( 1 - 1 * ({childrenExpression.Result}) - 2 * ({parentsExpression.Result}), 0, 1, {objectWhenExpression}, 1 ))");
                    return new
                    {
                        always = false,
                        condition = showConditionExpression,
                    };

                }, (prop, @new) =>
                {
                    var s = prop.Show;
                    s.Always = @new.always;
                    s.Expression.v = @new.condition;
                }, prop =>
                {
                    prop.Apply();
                });
            this._show = _show;
        }

        /// <summary>
        /// The cache is reset first, so the check sees the stored expression instead of a stale
        /// value.
        /// </summary>
        public override bool ObjectIsInitialized()
        {
            var bas = base.ObjectIsInitialized();
            if (!bas)
            {
                return false;
            }
            _show.ResetCache();
            return _show.Value == IxroRaObjectHide.Managed;
        }

        #region Methods -------------------------------------------------------

        protected virtual void Reconnect() { }

        #endregion

        #region Constructors --------------------------------------------------

        /// <summary>
        /// Chained constructors default id and the true object id to objectId, and normalization to
        /// true.
        /// </summary>
        protected IxroRaGraphicalObject(IxroRaDocument ixroRaDocument, char objectPrefix, string id, string objectId, string trueIxroraObjectId) : this(ixroRaDocument, objectPrefix, id, objectId, trueIxroraObjectId, true) { }

        protected IxroRaGraphicalObject(IxroRaDocument ixroRaDocument, char objectPrefix, string objectId, string trueIxroraObjectId, bool normalizeIxroRaObjectId) : this(ixroRaDocument, objectPrefix, objectId, objectId, trueIxroraObjectId, normalizeIxroRaObjectId) { }

        protected IxroRaGraphicalObject(IxroRaDocument ixroRaDocument, char objectPrefix, string objectId, string trueIxroraObjectId) : this(ixroRaDocument, objectPrefix, objectId, trueIxroraObjectId, true) { }

        protected IxroRaGraphicalObject(IxroRaDocument ixroRaDocument, char objectPrefix, string objectId) : this(ixroRaDocument, objectPrefix, objectId, objectId) { }

        #endregion

        #region Properties ----------------------------------------------------

        /// <summary>
        /// The setter installs the managed expression before recording the requested visibility,
        /// both inside ExecuteGraphicalCode.
        /// </summary>
        public override bool Show {
            get => Document.VisibilityManager.IsVisible(this);
            set => Document.ExecuteGraphicalCode(status => {
                _show.Value = IxroRaObjectHide.Managed;
                Document.VisibilityManager.SetVisibility(this, value);
            });
        }

        #endregion
    }
}
