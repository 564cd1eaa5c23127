/*
 * Describes a stored file: its user-facing name, where it lives on disk, size, digest and
 * description, with a Deleted flag instead of row removal. The mapping makes the folder plus disk
 * file name pair unique, so two records cannot point at the same disk file, and a version column
 * guards concurrent updates.
 */
using FluentNHibernate.Mapping;
using System;
using System.IO;

namespace Garvovex.JaldaRex.Repo.Model {
    public class File : ISoftDeletable {
        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string FileName { get; set; }
        public virtual string FileExtension { get; set; }
        public virtual string Folder { get; set; }
        public virtual string DiskFileName { get; set; }
        public virtual long FileSize { get; set; }
        public virtual string Digest { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual string Description { get; set; }
        public virtual bool Deleted { get; set; }

        /// <summary>
        /// Builds the disk path from Folder and DiskFileName; both are required columns, and
        /// Path.Combine throws if either is null.
        /// </summary>
        public virtual string DiskFilePath {
            get {
                return Path.Combine(Folder, DiskFileName);
            }
        }
    }

    internal class FileMap : ClassMap<File> {
        public FileMap() {
            Id(x => x.Id).GeneratedBy.Guid();
            // NHibernate's Version mapping increments this on each update and rejects a stale
            // write.
            Version(x => x.Version).Not.Nullable();
            Map(x => x.FileName).Length(255).Not.Nullable();
            Map(x => x.FileExtension).Length(255).Nullable();
            // Folder and DiskFileName share one unique key, so uniqueness applies to the pair, not
            // to each column.
            Map(x => x.Folder).Length(255).Not.Nullable().UniqueKey("idx_file_path");
            Map(x => x.DiskFileName).Length(255).Not.Nullable().UniqueKey("idx_file_path");
            Map(x => x.FileSize).Not.Nullable();
            Map(x => x.Digest).Length(40).Not.Nullable();
            Map(x => x.Created);
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Deleted).Not.Nullable();
        }
    }
}
