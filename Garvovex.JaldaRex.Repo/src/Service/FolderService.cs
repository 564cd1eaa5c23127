/*
 * Handles AppFolder CRUD with a permission filter. Each folder owns a VariableSequence of ordered
 * variables. Reads swap the sequence for one resolved by IVariableService, and create and update
 * resolve every variable through GetOrCreate before the base class persists the folder. Delete
 * first detaches recipients and destinations from the folder, then leaves the removal itself to
 * the base class.
 */
using System;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Transform;
using Garvovex.JaldaRex.Common;
using NOrderBy = NHibernate.Criterion.Order;
using FluentNHibernate.Utils;
using Castle.Core.Internal;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class FolderService : BaseCrudService<AppFolder>, IFolderService
    {
        private readonly ICrudPermissionFilter<AppFolder> _crudPermissionFilter;
        private readonly IVariableService _variableService;

        public FolderService( ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<AppFolder> crudPermissionFilter, IVariableService variableService ) : base( sessionManager,
            queryUtils, crudPermissionFilter )
        {
            _crudPermissionFilter = crudPermissionFilter;
            _variableService = variableService;
        }

        public override AppFolder Get( Guid id )
        {
            // Load gets the folder by id through NHibernate. The variable service then replaces
            // its sequence before it is returned.
            var folder = GetSession().Load<AppFolder>( id );
            folder.VariableSequence = _variableService.LoadVariablesFor( folder.VariableSequence );
            return folder;
        }

        protected override Boolean OnUpdate( AppFolder t )
        {
            var session = GetSession();
            // Edits the folder held by the session, not the detached argument. Only Name,
            // Description and the variable sequence are copied across before base.OnUpdate
            // receives dbFolder.
            var dbFolder = session.Load<AppFolder>( t.Id );
            dbFolder.Name = t.Name;
            dbFolder.Description = t.Description;
            dbFolder.VariableSequence = session.Load<VariableSequence>( t.VariableSequence.Id );
            // The stored ordered variables are cleared and rebuilt from the incoming list in its
            // order. Each gets a fresh OrderedVariable linked back to the stored sequence, with
            // its Variable resolved by GetOrCreate.
            dbFolder.VariableSequence.Variables.Clear();
            t.VariableSequence.Variables.ForEach( ov => { dbFolder.VariableSequence.Variables.Add( new OrderedVariable { VariableSequence = dbFolder.VariableSequence, Variable = _variableService.GetOrCreate( ov.Variable ) } ); } );

            return base.OnUpdate( dbFolder );
        }

        public override AppFolder OnCreate( AppFolder t )
        {
            var session = GetSession();
            SetVariableSequence( t.VariableSequence );
            return base.OnCreate( t );
        }

        private VariableSequence SetVariableSequence( VariableSequence v )
        {
            // Links each ordered variable back to its sequence and replaces its Variable with the
            // result of GetOrCreate, so the base create saves resolved variables.
            v.Variables.ForEach( ov =>
            {
                ov.Variable = _variableService.GetOrCreate( ov.Variable );
                ov.VariableSequence = v;
            } );
            return v;
        }

        protected override AppFolder OnDelete( Guid id )
        {
            ISession session = GetSession();
            AppFolder appFolder = session.Load<AppFolder>( id );
            appFolder.VariableSequence.Variables.ForEach( ov => { } );

            // Loops over list copies, not the live collections, while RemoveRecipient and
            // RemoveFolderDestination run. The base delete then runs once every destination is
            // detached.
            var fds = appFolder.FolderDestinations.ToList();
            foreach ( FolderDestination fd in fds )
            {
                var recipients = fd.Recipients.ToList();
                recipients.Each( fd.RemoveRecipient );
                appFolder.RemoveFolderDestination( fd );
            }
            return base.OnDelete( id );
        }
    }
}
