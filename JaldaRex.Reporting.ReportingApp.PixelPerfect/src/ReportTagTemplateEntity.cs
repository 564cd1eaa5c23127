/*
 * Base for tags built from a template entity. The constructor stores the entity and registers a
 * field in the parent's data source, keyed by the tag's combined data member, the entity type and
 * cacheKey. DataType records which CLR type that field carries. Subclasses supply how an output
 * control and its binding are prepared.
 */
using System;
using JaldaRex.Reporting.Interfaces;
using DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal abstract class ReportTagTemplateEntity<T> : ReportTag, ITagTemplateEntity, IReportTagTemplateEntity<T>
        where T : ITemplateEntity
    {
        private ReportTagTemplateEntity(ReportTagGroup parent, T templateEntity, DataType? dataType, string dataMember, bool bindUnderParent)
            : base(parent, dataMember, bindUnderParent)
        {
            TemplateEntity = templateEntity;

            // Text, Number and Time register typed fields (string, nullable double, nullable
            // DateTime) and return early. DataType holds the non-nullable type; for example,
            // Number gives double. Any other value, or no data type, falls through to an untyped
            // field with DataType object.
            if (dataType != null)
            {
                switch (dataType)
                {
                    case Interfaces.DataType.Text:
                        // this.DataMember is the path computed by ReportTag, not the raw argument;
                        // DataSource comes from the parent, so a live parent is required.
                        DataSource.AddField<string>(this.DataMember, typeof(T), cacheKey);
                        DataType = typeof(string);
                        return;
                    case Interfaces.DataType.Number:
                        DataSource.AddField<double?>(this.DataMember, typeof(T), cacheKey);
                        DataType = typeof(double);
                        return;
                    case Interfaces.DataType.Time:
                        DataSource.AddField<DateTime?>(this.DataMember, typeof(T), cacheKey);
                        DataType = typeof(DateTime);
                        return;
                }
            }

            DataSource.AddField(this.DataMember, typeof(T), cacheKey);
            DataType = typeof(object);
        }

        /// <summary>
        /// A null data type registers an untyped field.
        /// </summary>
        protected ReportTagTemplateEntity(ReportTagGroup parent, T templateEntity, string dataMember, bool bindUnderParent)
            : this(parent, templateEntity, null, dataMember, bindUnderParent)
        {
        }

        protected ReportTagTemplateEntity(ReportTagGroup parent, T templateEntity, DataType dataType, string dataMember, bool bindUnderParent)
            : this(parent, templateEntity, (DataType?)dataType, dataMember, bindUnderParent)
        {
        }

        protected abstract void PrepareOutput(XRControl outputControl, XRBinding outputBinding);

        public T TemplateEntity
        {
            get;
            private set;
        }


        public Type DataType
        {
            get;
            private set;
        }

        ITemplateEntity ITagTemplateEntity.TemplateEntity
        {
            get
            {
                return TemplateEntity;
            }
        }

        ITemplateEntity IReportTagTemplateEntity.TemplateEntity
        {
            get
            {
                return TemplateEntity;
            }
        }
    }
}
