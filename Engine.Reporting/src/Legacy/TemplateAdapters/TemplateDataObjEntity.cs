/*
 * Root of the template adapters. It holds the template node settings, the report and the data-app
 * registry given at construction. From them it derives the connection's data document, the
 * entity's id and name, and its custom property values and definitions. Subclasses supply the
 * actual data object through GetDataI and DataObj.
 */
using System;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using IDataObj=JaldaRex.Reporting.Interfaces.IDataObj;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	internal abstract class TemplateDataObjEntity<TTemplateNode, TContentNode, TTemplateNodeSettings> :
		ITemplateEntity<TTemplateNodeSettings>,
		ITemplateEntityEx
		where TTemplateNode : TemplateNode, ITemplateNode<TTemplateNodeSettings>
		where TContentNode : ContentNode, Garvovex.Reporting.Reports.Tree.Content.IContentNode<TTemplateNode>
		where TTemplateNodeSettings : TemplateNodeSettings, new()
	{
		private readonly TTemplateNodeSettings _templateNodeSettings;
		private IPropertyValueList _propertyValueList;

		public abstract IDataObj DataObj { get; }

		protected abstract object GetDataI();

		protected TemplateDataObjEntity(
			OfficeReport officeReport,
			TTemplateNodeSettings templateNodeSettings,
			IDataApps dataApps)
		{
			_templateNodeSettings = templateNodeSettings;
			OfficeReport = officeReport;
			DataApps = dataApps;
		}

		protected TIDataType GetDataIFromDoc<TIDataType>(string objectId)
			where TIDataType : class
		{
			var dataDoc = GetDataDoc();
			// Looks up the document for this template's connection, then the object with the given
			// id inside it.
			return dataDoc.Objects[objectId].UnknownCast<TIDataType>();
		}

		protected IDataDoc GetDataDoc()
		{
			// The connection id comes from the template settings, so every entity built on the
			// same settings resolves to the same document.
			return DataApps.GetDataDocByID(TemplateNodeSettings.GetConnectionId());
		}

		public OfficeReport OfficeReport { get; private set; }

		protected TTemplateNodeSettings TemplateNodeSettings
		{
			get { return _templateNodeSettings; }
		}

		protected IDataApps DataApps
		{
			get;
			private set;
		}

		[Implements(typeof(IPropertyValueList))]
		protected IPropertyValueList PropertyValueList
		{
			// Built on first access from the settings' property values and reused afterwards, so
			// later changes to those settings are not picked up.
			get { return _propertyValueList ?? (_propertyValueList = new PropertyValueList(TemplateNodeSettings.PropertyValues, true)); }
		}

		[Implements(typeof(IPropertyDefList))]
		protected IPropertyDefList PropertyDefList
		{
			get
			{
				// Each access goes through GetDataI, which may retrieve the data object again; the
				// result is null when that object does not support custom properties.
				var customPropertiesEntity = GetDataI().UnknownAs<IDataCustomPropertiesEntity>();
				if (customPropertiesEntity == null)
					return null;

				return customPropertiesEntity.GetCustomProperties();
			}
		}

		#region NPODataModel

		public void SetName(string Value, object ExcludeNames)
		{
			// Renaming is never supported; the name always comes from the template id.
			throw new NotSupportedException();
		}

		public bool TryGetDataObjID(out string ID)
		{
			// Only TemplateObjectNodeSettings carry an object id; any other settings report false
			// with a null ID.
			var templateId = TemplateNodeSettings as TemplateObjectNodeSettings;
			if (templateId == null)
			{
				ID = null;
				return false;
			}

			ID = templateId.ObjectId;
			// An empty object id still sets ID to "", but the method returns false.
			return !string.IsNullOrEmpty(ID);
		}

		public string ID => Name;

		public string Name => TemplateNodeSettings.TemplateId;

		public string Label { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

		public IDataDoc DataDoc => GetDataDoc();
		public string DataDocID => TemplateNodeSettings.GetConnectionId();
		#endregion

		object ITemplateEntityEx.GetDataI()
		{
			return GetDataI();
		}

		TTemplateNodeSettings ITemplateEntity<TTemplateNodeSettings>.TemplateNodeSettings => TemplateNodeSettings;
	}
}
