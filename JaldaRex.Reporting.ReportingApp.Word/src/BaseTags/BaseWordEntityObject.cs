/*
 * Base for single tag objects tied to a template entity. The constructor stores the entity and
 * template node and normalizes the tag name through TagHelper.DoubleAngleBrackets. UniqueTagName
 * gives each instance its own placeholder text built from a private GUID, so subclasses can swap
 * the shared tag for it in one phase and find it again in a later one.
 */
using Aspose.Words;
using JaldaRex.Reporting.Interfaces;
using System;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	internal abstract class BaseWordEntityObject<T> : BaseWordObject, IBaseWordEntityObject<T>, ITagTemplateEntity where T : ITemplateEntity
	{
		private readonly Node	 		templateNode;
		private readonly int[]			tagIndex;
		private string uniqueTagName;
		/// <summary>
		/// Generated once per instance; it is the only thing that makes UniqueTagName differ
		/// between tags with the same TagName.
		/// </summary>
		private readonly string guid = Guid.NewGuid().ToString();

		#region IBaseWordEntityObject<T> Members

		T IBaseWordEntityObject<T>.Entity
		{
			get	{ return Entity; }
		}

		string IBaseWordEntityObject<T>.TagName
		{
			get { return TagName; }
		}

		string IBaseWordEntityObject<T>.UniqueTagName
		{
			get { return UniqueTagName; }
		}

		#endregion

		public BaseWordEntityObject(BaseWordObject Parent, T TemplateEntity, Node TemplateNode, 
			string TagName, int[] TagIndex) : base (Parent)
		{
			Entity				= TemplateEntity;
			this.templateNode	= TemplateNode;
			this.TagName		= TagHelper.DoubleAngleBrackets(TagName, true);
			tagIndex			= TagIndex;
		}

		#region ITagTemplateEntity Members

		ITemplateEntity ITagTemplateEntity.TemplateEntity
		{
			get {return Entity;}
		}

		#endregion
		
		public override Node TemplateNode
		{
			get { return templateNode; }
		}

		protected T Entity
		{
			get;
			private set;
		}

		protected string TagName
		{
			get;
			private set;
		}

		protected string UniqueTagName
		{
			get
			{
				// Computed on first access and cached for the object's lifetime.
				return uniqueTagName ?? (uniqueTagName = GetUniqueTagName());
			}
		}

		/// <summary>
		/// Keeps the tag text after its first '&lt;' and prefixes "&lt;" plus the GUID. For
		/// example, "&lt;&lt;Price&gt;&gt;" becomes "&lt;" + guid + "&lt;Price&gt;&gt;".
		/// </summary>
		protected virtual string GetUniqueTagName()
		{
			return "<" + guid
				+ TagName.Substring(TagName.IndexOf('<') + 1);
		}
	}
}
