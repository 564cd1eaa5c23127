/*
 * Pairs a format's properties object with a property value list and can duplicate both for the
 * same app and output format. The constructor rebinds the properties to the passed list when they
 * support relinking. It keeps the list the properties expose themselves if they have one, and uses
 * the passed list otherwise. Interface queries try the standard answer first, then the properties
 * object, then the list.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;
using System;

namespace Engine.Reporting.Support
{
    internal class FileFormatPropertiesClonable : IUnknownEx, IFileFormatPropertiesClonable
    {
        private IReportingApp _app;
        private IFileFormat _outputFormat;
        private IFileFormatProperties _properties;
        private IPropertyValueList _propertyValueList;

        public FileFormatPropertiesClonable(IReportingApp app, IFileFormat outputFormat, IFileFormatProperties fileFormatProperties, IPropertyValueList propertyValues)
        {
            this._app = app;
            this._outputFormat = outputFormat;

            this._properties = fileFormatProperties;
            var rl = _properties.UnknownAs<JaldaRex.Reporting.Interfaces.FileFormatBaseProperties>() as IFileFormatPropertiesRelink;
            if (rl != null)
            {
                rl.LinkTo(propertyValues);
            }

            if (!this._properties.UnknownSupports<IPropertyValueList>(out this._propertyValueList))
            {
                this._propertyValueList = propertyValues;
            }


        }

        bool IUnknownEx.SupportEx(Guid IID)
        {
            bool r = this.StandardSupportEx(IID);
            // Without a value list nothing is delegated, not even to _properties, so only the
            // standard interfaces are reported.
            if (r || this._propertyValueList == null)
            {
                return r;
            }
            return this._properties.UnknownIs(IID) || this._propertyValueList.UnknownIs(IID);
        }

        bool IUnknownEx.SupportExx(Guid IID, out object ppvObject)
        {
            bool r = this.StandardSupportExx(IID, out ppvObject);
            if (r || this._propertyValueList == null)
            {
                return r;
            }
            return this._properties.UnknownSupports(IID, out ppvObject) || this._propertyValueList.UnknownSupports(IID, out ppvObject);
        }

        /// <summary>
        /// Fills a new list from this object's IPropertyValueList view and has the app build fresh
        /// format properties over it. The result is wrapped, so the clone is built on a new list
        /// instead of the original's.
        /// </summary>
        IFileFormatPropertiesClonable IFileFormatPropertiesClonable.Clone()
        {
            var list = new PropertyValueList();
            this.UnknownCast<IPropertyValueList>().CloneTo(list);

            var fileFormatProperties = this._app.GetOutputFormatProperties(this._outputFormat, new FileFormatBaseProperties(list));

            return new FileFormatPropertiesClonable(this._app, this._outputFormat, fileFormatProperties, list);
        }
    }
}
