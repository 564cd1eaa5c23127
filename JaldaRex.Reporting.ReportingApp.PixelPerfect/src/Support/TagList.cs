/*
 * Supplies list types that carry the owning app object: BaseList is a List<T> with an App
 * reference, and ReportTagList exposes it as a TagList of ITag.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Base;
using App = JaldaRex.Reporting.ReportingApp.PixelPerfect.Base.App;
using System.Collections;
using System.Collections.Generic;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Support
{
    abstract class BaseList<A, T> :
        List<T>,
        IAppObject<A>,
        IBaseList
        where A : App
    {
        protected BaseList(A app)
        {
            App = app;
        }

        protected BaseList(A app, IEnumerable<T> collection)
            : base(collection)
        {
            App = app;
        }

        public A App { get; private set; }

        int IBaseList.Count { get { return this.Count; } }
    }

    class ReportTagList<A> :
        BaseList<A, ITag>,
        TagList
        where A : App
    {
        public ReportTagList(A app)
            : base(app)
        {
        }

        void ITagList.Add(ITag Tag)
        {
            // Null tags are ignored rather than stored.
            if (Tag != null)
                Add(Tag);
        }

        ITag ITagList.this[object IndexOrID]
        {
            // IndexOrID must hold a boxed int position; any other value makes the cast throw.
            get { return this[(int)IndexOrID]; }
        }
    }
}
