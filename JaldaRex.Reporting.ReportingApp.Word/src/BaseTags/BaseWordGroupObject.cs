/*
 * Base for tags that contain other tags. It creates the child TagList, forwards the ITagGroup
 * calls to abstract PostPrepareOutput and FinalizeOutput hooks, and can reset every child's output
 * node.
 */
using System.Linq;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	internal abstract class BaseWordGroupObject : BaseWordObject, ITagGroup
	{
		public BaseWordGroupObject(BaseWordObject Parent) : base (Parent) 
		{
			Tags = new JaldaRex.Reporting.Support.TagList();
		}

		#region ITagGroup Members

		TagList ITagGroup.Tags
		{
			get {return Tags;}
		}

		void ITagGroup.PostPrepareOutput()
		{
			PostPrepareOutput();
		}

		void ITagGroup.FinalizeOutput()
		{
			FinalizeOutput();
		}

		protected abstract void PostPrepareOutput();
		protected abstract void FinalizeOutput();

		#endregion
		
		public TagList Tags
		{
			get;
			private set;
		}

		/// <summary>
		/// Each child recomputes its output node relative to its parent's current output node, so
		/// this should run after this group's own output node is up to date.
		/// </summary>
		protected void ResetChildrenProduce()
		{
			foreach (BaseWordObject item in Helper.AsEnumerable(Tags).Cast<BaseWordObject>())
				item.ResetProduce();
		}
	}
}
