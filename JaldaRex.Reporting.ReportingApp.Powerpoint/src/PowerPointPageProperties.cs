/*
 * Holds the slide range a page tag applies to, stored as text such as "2-5" under the key
 * "Slides". The setter checks the syntax first. When template entities were supplied, it then
 * compares the new range against the stored range of every other dataset entity via
 * CheckIntersection. Syntax errors and overlaps each show an error dialog and keep the old value.
 * Empty or null input clears the range.
 */
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Powerpoint.Properties;
using Telmerio.NET.DelphiInterop;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows.Forms;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public class PowerPointPageProperties : PowerPointBaseProperties
    {
        #region fields
        private static readonly ReportingPropertyValue<string> SlidesNumber = new ReportingPropertyValue<string>
        {
            Description = Resources.PageSlides,
            Value = ""
        };
        private ITemplateEntityList _TemplateEntities;
        private IPropertyValueList _PropertyValues;
        #endregion

        public PowerPointPageProperties(IPropertyValueList PropertyValues, ITemplateEntityList TemplateEntities) : base(PropertyValues)
        {
            _PropertyValues = PropertyValues;
            // When null is passed, as the setter does for its probe objects, the overlap check in
            // SlideNumber is skipped.
            if (TemplateEntities != null)
            {
                _TemplateEntities = TemplateEntities;
            }
        }


        #region Report API
        [ReportingHideProperty]
        public IPropertyValueList PropertyValues
        {
            get
            {
                return _PropertyValues;
            }
        }

        #endregion

        private ReportingPropertyValue<string> GetSlidesNumber()
        {
            return PowerPointPageProperties.SlidesNumber;
        }

        /// <summary>
        /// Expects two-element arrays holding integer text, lower bound first. Each inclusive range
        /// is expanded into its numbers, with lengths upper - lower + 1, and the method reports
        /// whether the two ranges share any number. For example, 2-5 and 4-7 share 4 and 5, so the
        /// result is true.
        /// </summary>
        private bool CheckIntersection(string[] A, string[] B)
        {
            int[] LA = new int[Convert.ToInt32(A[1]) - Convert.ToInt32(A[0]) + 1];
            int[] LB = new int[Convert.ToInt32(B[1]) - Convert.ToInt32(B[0]) + 1];

            for (int i = 0; i < LA.Count(); i++)
            {
                LA[i] = Convert.ToInt32(A[0]) + i;
            }
            for (int i = 0; i < LB.Count(); i++)
            {
                LB[i] = Convert.ToInt32(B[0]) + i;
            }

            foreach (int item in System.Linq.Enumerable.Intersect(LA, LB))
            {
                return true;
            }

            return false;

        }

        #region Public Properties
        [ReportingPropertyLabel(typeof(Resources), "PageSlides")]
        public string SlideNumber
        {
            get
            {
                return Values.GetValue<string>("Slides", "");
            }
            set
            {
                bool error = false;
                bool intersection = false;
                int upperb, lowerb;
                string[] sa = new String[2];
                if (value != "" && value != null)
                {
                    try
                    {
                        sa = value.Split('-');
                        // Accepts only exactly two parts with 0 < lower < upper. "3-3", "0-2",
                        // "5-2", "7" and "a-b" are all treated as syntax errors.
                        if (sa.Count() == 2 && int.TryParse(sa[1], out upperb) && int.TryParse(sa[0], out lowerb) && (lowerb < upperb) && (lowerb > 0) && (upperb > 0))
                        {
                            if (_TemplateEntities != null)
                            {
                                PowerPointPageProperties test;
                                for (int i = 0; i < _TemplateEntities.Count; i++)
                                {
                                    // Only entities that are datasets and carry a property list
                                    // are compared. Entries whose reference equals this object's
                                    // own list are skipped, so the range is not tested against
                                    // itself.
                                    if (_TemplateEntities[i].UnknownIs<ITemplateDataset>() && (_TemplateEntities[i].UnknownIs<IPropertyValueList>()) && (_TemplateEntities[i] != _PropertyValues))
                                    {
                                        // A probe instance built on the other entity's values is
                                        // used just to read that entity's stored range.
                                        test = new PowerPointPageProperties(_TemplateEntities[i].UnknownAs<IPropertyValueList>(), null);
                                        if (test.SlideNumber != "" && test.SlideNumber != null)
                                        {
                                            // If another entity's stored range cannot be
                                            // converted, Convert.ToInt32 throws and the catch
                                            // below reports it as a syntax error.
                                            if (CheckIntersection(test.SlideNumber.Split('-'), sa))
                                            {

                                                // The first overlapping entity found is named in the
                                                // dialog, and the search stops there.
                                                MessageBox.Show(string.Format(Resources.PageSlidesPropertyIntersectionError, _TemplateEntities[i].Name), Resources.PageSlidesRangeError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                intersection = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        else
                        {
                            error = true;
                        }
                    }
                    catch
                    {
                        error = true;
                    }

                    // On a syntax error the previously stored range stays in place.
                    if (error)
                    {
                        MessageBox.Show(Resources.PageSlidesPropertySyntaxError, Resources.PageSlidesRangeError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    else
                    {
                        // An overlap likewise leaves the stored range unchanged, after its own
                        // dialog has been shown.
                        if (!intersection)
                        {
                            Values.Strings["Slides"] = value;
                        }
                    }
                }
                else
                {
                    // Empty or null input clears the range without any validation.
                    Values.Strings["Slides"] = "";
                }
            }
        }
        #endregion
    }
}
