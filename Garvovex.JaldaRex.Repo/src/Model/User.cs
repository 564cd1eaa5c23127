using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Data Model of a User
    /// </summary>
    public class User : Recipient, IHasLastUpdate
    {
        private EmailAddress _emailAddress;
        private IList<StarredPublishedReport> _starredPublishedReports;
        private IList<PublishedReport> _publishedReports;
        private IList<OnDemandRequest> _onDemandRequests;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public User()
        {
            Groups = new List<UserGroup>();
            Imports = new List<UserImportAssoc>();
            _starredPublishedReports = new List<StarredPublishedReport>();
            _publishedReports = new List<PublishedReport>();
            _onDemandRequests = new List<OnDemandRequest>();
        }

        /// <summary>
        /// UTC creation date
        /// </summary>
        public virtual DateTime Created { get; protected internal set; }
        /// <summary>
        /// UTC date of the last update.
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        public virtual string Email { get; set; }
        /// <summary>
        /// Setting the address also copies its Email string, or null, so the two stay in step;
        /// setting Email directly does not touch EmailAddress.
        /// </summary>
        public virtual EmailAddress EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; Email = _emailAddress != null ? _emailAddress.Email : null; }
        }
        public virtual string KeyId { get; set; }
        public virtual IList<UserGroup> Groups { get; set; }
        /// <summary>
        /// The user's SID. Null if the user is not a domain user.
        /// </summary>
        public virtual string Sid { get; set; }
        /// <summary>
        /// Salt. Not null for standard user; null for domain users.
        /// </summary>
        public virtual string Salt { get; set; }
        /// <summary>
        /// Hashed password. Not null for standard user; null for domain users.
        /// </summary>
        public virtual string HashedPassword { get; set; }
        /// <summary>
        /// List of all the NewsstandServer on which the users has been imported.
        /// </summary>
        public virtual IList<UserImportAssoc> Imports { get; set; }
        /// <summary>
        /// The user's timezone identifier
        /// </summary>
        public virtual string Timezone { get; set; }
        /// <summary>
        /// The user's locale identifier
        /// </summary>
        public virtual string Locale { get; set; }
        public virtual string Nickname { get; set; }
        public virtual string Title { get; set; }
        public virtual string Company { get; set; }
        public virtual string JobTitle { get; set; }
        public virtual string Department { get; set; }
        public virtual string Office { get; set; }
        public virtual string Folder { get; set; }
        public virtual string SubFolder { get; set; }
        /// <summary>
        /// The user's password in clear. Always null, unless we are adding a new user.
        /// </summary>
        public virtual string Password { get; set; }
        public virtual bool ChangePassword { get; set; }
        public virtual string DomainAccount { get; set; }

        public virtual bool IsAdmin { get; set; }
        public virtual DateTime LastLoginAttempt { get; set; }
        /// <summary>
        /// Mapped as nullable, though a double cannot hold null here.
        /// </summary>
        public virtual double LoginDelay { get; set; }
        /// <summary>
        /// User's collection of PublishedReports.
        /// </summary>
        public virtual IList<PublishedReport> PublishedReports
        {
            get { return _publishedReports; }
            protected set { _publishedReports = value; }
        }
        /// <summary>
        /// User's collection of StarredPublishedReports (favorite published reports).
        /// </summary>
        public virtual IList<StarredPublishedReport> StarredPublishedReports
        {
            get { return _starredPublishedReports; }
            protected set { _starredPublishedReports = value; }
        }
        /// <summary>
        /// User's collection of OnDemandRequests.
        /// </summary>
        public virtual IList<OnDemandRequest> OnDemandRequests
        {
            get { return _onDemandRequests; }
            protected set { _onDemandRequests = value; }
        }

        /// <summary>
        /// Additional method to add a group for the collection groups and users
        /// </summary>
        /// <param name="group">user group to add to this user</param>
        public virtual void AddUserGroup(UserGroup group)
        {
            if (Groups.Contains(group))
            {
                return;
            }

            Groups.Add(group);
            group.Users.Add(this);
        }

        /// <summary>
        /// Additional method to remove a group from the collection groups and users
        /// </summary>
        /// <param name="group">user group to remove from this user</param>
        public virtual void RemoveUserGroup(UserGroup group)
        {
            if (!Groups.Contains(group))
            {
                return;
            }

            Groups.Remove(group);
            group.Users.Remove(this);
        }

        /// <summary>
        /// Additional method to add an import for the collection imports and users
        /// </summary>
        /// <param name="import">user import to add to this user</param>
        public virtual void AddImport(UserImportAssoc import)
        {
            if (Imports.Contains(import))
            {
                return;
            }

            Imports.Add(import);
            import.User = this;
        }

        /// <summary>
        /// Additional method to remove an import from the collection imports
        /// </summary>
        /// <param name="import">user import to remove from this user</param>
        public virtual void RemoveImport(UserImportAssoc import)
        {
            if (!Imports.Contains(import))
            {
                return;
            }

            Imports.Remove(import);
        }

        /// <summary>
        /// Determines whether the current user is the native administrator of the server
        /// </summary>
        public virtual bool IsAdminFromRoles()
        {
            // True only for a role that is a system role and holds all actions and all apps.
            return Roles.Any(r => r.HasAllActions
                                  && r.HasAllApps
                                  && r.IsSystemRole);
        }

        /// <summary>
        /// Determines whether the current user is a remote Active Directory user
        /// </summary>
        public virtual bool IsNtDomainUser()
        {
            // Needs both a domain account and a SID; either one empty means a local user.
            return !string.IsNullOrEmpty(DomainAccount) && !string.IsNullOrEmpty(Sid);
        }
    }

    /// <summary>
    /// Class mapping NHibernate of User class
    /// </summary>
    internal class UserMap : SubclassMap<User>
    {
        public UserMap()
        {
            // "user" is a reserved word in PostgreSQL, so the table is named usr.
            Table("usr"); // "user" is reserved on PostgreSQL
            Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.Deleted).Not.Nullable();
            Map(x => x.KeyId).CustomSqlType("text").Nullable();
            Map(x => x.Sid).Length(80).Nullable();
            // Lengths 16 and 44 bound the stored salt and hash strings; longer encodings will not
            // fit.
            Map(x => x.Salt).Length(16).Nullable();
            Map(x => x.HashedPassword).Length(44).Nullable();
            Map(x => x.DomainAccount).CustomSqlType("text").Nullable();
            Map(x => x.Locale).CustomSqlType("text").Nullable();
            Map(x => x.Timezone).CustomSqlType("text").Not.Nullable();
            Map(x => x.LastLoginAttempt).Nullable();
            Map(x => x.LoginDelay).Nullable();
            Map(x => x.Folder).CustomSqlType("text").Nullable();
            Map(x => x.SubFolder).CustomSqlType("text").Nullable();
            Map(x => x.Nickname).CustomSqlType("text").Nullable();
            Map(x => x.Title).CustomSqlType("text").Nullable();
            Map(x => x.Company).CustomSqlType("text").Nullable();
            Map(x => x.JobTitle).CustomSqlType("text").Nullable();
            Map(x => x.Department).CustomSqlType("text").Nullable();
            Map(x => x.Office).CustomSqlType("text").Nullable();
            // Unique key: two users cannot share one email address row. The address is saved and
            // deleted with the user.
            References(x => x.EmailAddress).UniqueKey("idx_user_email").Nullable().Cascade.All();
            HasMany(x => x.Imports).AsBag().Inverse().Cascade.Delete();
            // Inverse: membership is written through UserGroup.Users.
            HasManyToMany(x => x.Groups).AsBag().Inverse().Table("user_group_to_usr");
            HasMany(x => x.PublishedReports).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.StarredPublishedReports).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.OnDemandRequests).AsBag().Inverse().Cascade.Delete();
        }
    }
}
