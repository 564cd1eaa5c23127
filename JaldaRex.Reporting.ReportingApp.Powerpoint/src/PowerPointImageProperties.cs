/*
 * Exposes the image tag's stretch setting as an editable property, backed by the tag's property
 * value list, with a fixed list of choices for the editor.
 */
using Aspose.Slides;
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Powerpoint.Properties;
using Telmerio.NET.DelphiInterop;
using System.CodeDom.Compiler;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public class PowerPointImageProperties : PowerPointBaseProperties
    {
        #region Fields

        private readonly IPropertyValueList _propertyValues;
        /// <summary>
        /// These pairs form the choice list the editor shows, each pairing a localized description
        /// with the enum value stored for it.
        /// </summary>
        private static readonly ReportingPropertyValue<int>[] ImageStretchValues = new ReportingPropertyValue<int>[]
        {
            new ReportingPropertyValue<int>{Description = Resources.ImageTagStretchActionNone, Value = (int)ImageStretchKind.None},
            new ReportingPropertyValue<int>{Description = Resources.ImageTagStretchActionFitInside, Value = (int)ImageStretchKind.FitInside},
            new ReportingPropertyValue<int>{Description = Resources.ImageTagStretchActionFitWidth, Value = (int)ImageStretchKind.FitWidth},
            new ReportingPropertyValue<int>{Description = Resources.ImageTagStretchActionFitHeight, Value = (int)ImageStretchKind.FitHeight},
            new ReportingPropertyValue<int>{Description = Resources.ImageTagStretchActionStretch, Value = (int)ImageStretchKind.Stretch}
        };

        /// <summary>
        /// The numeric values are what gets persisted, so renumbering them would change the meaning
        /// of already saved tags.
        /// </summary>
        public enum ImageStretchKind
        {
            None = 0,
            FitInside = 1,
            FitWidth = 2,
            FitHeight = 3,
            Stretch = 4
        }

        #endregion

        public PowerPointImageProperties(IPropertyValueList PropertyValues) : base(PropertyValues)
        {
            _propertyValues = PropertyValues;
        }

        #region Helper Methods

        private ReportingPropertyValue<int>[] GetImageValueList()
        {
            return ImageStretchValues;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The attribute names GetImageValueList by string, so that method must keep its name for
        /// the editor to find the choices.
        /// </summary>
        [ReportingValueListMethod(ValueListType.Custom, "GetImageValueList"), ReportingPropertyLabel(typeof(Resources), "ImageTagStretchActionLabel")]
        public ImageStretchKind ImageStretch
        {
            get
            {
                // The value is stored as an int under "PowerPointImageTag.StretchAction". When no
                // value has been saved yet, FitInside is returned.
                return (ImageStretchKind)Values.GetValue<int>("PowerPointImageTag.StretchAction", (int)ImageStretchKind.FitInside);
            }
            set { Values.Integers["PowerPointImageTag.StretchAction"] = (int)value; }
        }

        #endregion

        #region Report API

        [ReportingHideProperty]
        public IPropertyValueList PropertyValues
        {
            get
            {
                return _propertyValues;
            }
        }
        #endregion
    }
}
