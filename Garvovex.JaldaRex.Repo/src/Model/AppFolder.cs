/*
 * Stores a named folder of an App whose path comes from its VariableSequence, and owns its folder
 * destinations. AsPath returns an empty string without a sequence, while AsReplaceablePath returns
 * null then, so callers can tell the two apart. The add and remove methods keep each destination's
 * Folder back reference matching the list, since that reference writes folder_id. Version gives
 * optimistic concurrency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Castle.Core.Internal;
using FluentNHibernate.Mapping;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class AppFolder
    {
        public AppFolder()
        {
            FolderDestinations = new List<FolderDestination>();
        }


        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }


        public virtual string Name { get; set; }
        public virtual string Description { get; set; }


        public virtual string AsPath()
        {
            if (VariableSequence == null)
            {
                return string.Empty;
            }

            return VariableSequence.AsPath();
        }

        /// <summary>
        /// Joins each variable's replaceable path with no separator, skipping null items and items
        /// without a Variable; for example, variables yielding "a" and "b" give "ab".
        /// </summary>
        public virtual string AsReplaceablePath()
        {
            if (VariableSequence == null)
            {
                return null;
            }

            var buf = new StringBuilder();

            VariableSequence.Variables.ForEach(item =>
            {
                if (item != null && item.Variable != null)
                {
                    buf.Append(item.Variable.AsReplaceablePath());
                }
            });

            return buf.ToString();
        }

        public virtual App App { get; set; }
        public virtual VariableSequence VariableSequence { get; set; }

        public virtual IList<FolderDestination> FolderDestinations { get; set; }
        /// <summary>
        /// Duplicates, as judged by the list's Contains, are ignored. Setting d.Folder is required:
        /// the collection is inverse, so only the destination's reference stores folder_id.
        /// </summary>
        public virtual void AddFolderDestination(FolderDestination d)
        {
            if (FolderDestinations.Contains(d))
            {
                return;
            }

            FolderDestinations.Add(d);
            d.Folder = this;
        }

        /// <summary>
        /// Clearing the back reference and removing it from the list together make the destination
        /// an orphan, which the AllDeleteOrphan cascade deletes at flush.
        /// </summary>
        public virtual void RemoveFolderDestination(FolderDestination f)
        {
            FolderDestinations.Remove(f);
            f.Folder = null;
        }
    }

    internal class AppFolderMap : ClassMap<AppFolder>
    {
        public AppFolderMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();

            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();

            // These timestamps come from the database default on insert and are read back;
            // ReadOnly keeps NHibernate from ever writing them.
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();

            // Cascade.All saves and deletes the sequence together with its folder.
            References(x => x.VariableSequence).Not.Nullable().Cascade.All();
            HasMany(x => x.FolderDestinations).AsBag().KeyColumn("folder_id").Inverse().Cascade.AllDeleteOrphan();

            References(x => x.App).Not.Nullable();

        }
    }
}
