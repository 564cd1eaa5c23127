/*
 * Maps the App entity to its table with FluentNHibernate. It uses a Guid key and a version column
 * for NHibernate concurrency control, and stores the name and description as text. The database
 * fills in the creation timestamp. Each child collection is owned by its child rows and cascades
 * every operation from the app. Roles are linked through the role_app join table.
 */
using System;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Repo.Security;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Nhibernate mapping of App
    /// </summary>
    internal class AppMap : ClassMap<App>
    {
        public AppMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // The database default fills Created on insert, and NHibernate reads it back
            // afterwards. ReadOnly keeps NHibernate from ever writing this column.
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert()
                .ReadOnly();
            // Unlike Created, LastUpdate only has a default and stays writable, so updates can set
            // it.
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Enabled).Not.Nullable();
            References(x => x.SmtpConfiguration).Nullable();
            // Inverse means the child's own reference sets the foreign key. Cascade.All saves and
            // deletes these children along with the app.
            HasMany(x => x.AppTasks).AsBag().Inverse().Cascade.All();
            HasMany(x => x.Folders).AsBag().Inverse().Cascade.All();
            HasMany(x => x.Filters).AsBag().Inverse().Cascade.All();
            HasMany(x => x.DataConnections).AsBag().Inverse().Cascade.All();
            HasMany(x => x.Reports).AsBag().Inverse().Cascade.All();
            HasMany(x => x.Conditions).AsBag().Inverse().Cascade.All();
            // Inverse makes the role side write role_app rows, so a role added only to App.Roles
            // is not persisted.
            HasManyToMany(x => x.Roles).AsBag().Table("role_app").Inverse();
        }
    }
}
