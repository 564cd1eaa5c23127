/*
 * Describes a report template: title, description, report type, a default flag and an optional
 * attached File, mapped to one table.
 */
using System;
using Garvovex.JaldaRex.Common.Model;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    #region Classes

    public class TemplateFile : IHasLastUpdate
    {
        private string _title;
        private string _description;

        /// <summary>
        /// Title and Description start as empty strings, so a new template already meets their
        /// not-null columns.
        /// </summary>
        public TemplateFile()
        {
            _title = string.Empty;
            _description = string.Empty;
        }

        #region Properties

        public virtual Guid Id { get; set; }

        public virtual string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public virtual string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public virtual bool IsDefault { get; set; }

        public virtual ReportTypeId Type { get; set; }

        public virtual File File { get; set; }

        public virtual string FileName
        {
            get
            {
                // Returns null rather than throwing when no file is attached.
                if ( File == null ) { return null; }

                return File.FileName;
            }
        }

        public virtual System.DateTime LastUpdate { get; set; }

        #endregion
    }

    #endregion

    #region Mappings

    public class TemplateFileMapping : ClassMap<TemplateFile>
    {
        #region Constructor

        public TemplateFileMapping()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            this.Map(x => x.Title).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.Description).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.IsDefault).Not.Nullable();
            this.Map(x => x.Type).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ReportTypeId>>();
            // ReadOnly keeps LastUpdate out of writes, so the database default sets it on insert
            // and updates made through this mapping never change it.
            this.Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").ReadOnly();

            // Deleting a template also deletes its File; saving a template does not cascade to the
            // File.
            this.References(x => x.File).Nullable().Cascade.Delete();
        }

        #endregion
    }

    #endregion
}
