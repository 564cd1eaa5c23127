/*
 * Base for tag objects that both hold a template entity and own child tags. It keeps the template
 * node and entity, normalizes the tag name through TagHelper.DoubleAngleBrackets, and builds a
 * per-instance unique tag name on first use. The explicit interface members forward to the
 * protected properties. Group behaviour and the Tags list come from BaseWordGroupObject.
 */
using JaldaRex.Reporting.Interfaces;
using System;
using Aspose.Words;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	internal abstract class BaseWordEntityGroupObject<T> : BaseWordGroupObject, IBaseWordEntityObject<T>, ITagTemplateEntity where T : ITemplateEntity
	{
		private readonly Node	 		templateNode;
		private readonly int[]			tagIndex;
		private string uniqueTagName;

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
		
		/// <summary>
		/// A new GUID per instance, so two tags with the same name still get different unique
		/// names.
		/// </summary>
		public readonly string guid = Guid.NewGuid().ToString();

		public BaseWordEntityGroupObject(BaseWordObject Parent, T TemplateEntity, Node TemplateNode,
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
				// Built lazily once and cached, so every later read returns the same string.
				return uniqueTagName ?? (uniqueTagName = GetUniqueTagName());
			}
		}

		/// <summary>
		/// Replaces everything up to and including the first '&lt;' with "&lt;" plus the GUID. For
		/// example, "&lt;&lt;Name&gt;&gt;" becomes "&lt;" + guid + "&lt;Name&gt;&gt;".
		/// </summary>
		protected virtual string GetUniqueTagName()
		{
			return "<" + guid
				+ TagName.Substring(TagName.IndexOf('<') + 1);
		}
	}
}
