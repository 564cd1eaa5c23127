/*
 * Answers permission questions by asking an assertion for a resolver, which reads access rules
 * through the shared ACL loader and returns a typed result. Check and CheckNot turn an unwanted
 * result into a SecurityException carrying the caller's message. Overloads without a user id take
 * the current user from the authentication service and pass the id on to the overloads that take
 * one. Overloads without a resource id resolve with a null resource. Every public method is marked
 * as a read-only transaction with Required propagation.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Transactions;
using System;
using System.Security;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class PermissionService : IPermissionService
    {
        /// <summary>
        /// Handed to every resolver, so the assertion alone decides which ACL data is read.
        /// </summary>
        private readonly IAclLoader _aclLoader;
        private readonly IAuthenticationService _authenticationService;

        public PermissionService(
            IAclLoader aclLoader, IAuthenticationService authenticationService)
        {
            _aclLoader = aclLoader;
            _authenticationService = authenticationService;
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual T Resolve<T>(Guid userId, IPermissionAssertion<T> assertion, Guid resourceId)
        {
            // A new resolver is built from the assertion on each call and gets the loader, the
            // user and the resource. Its result is returned unchanged.
            var resolver = assertion.CreateResolver();
            return resolver.ResolvePermission(_aclLoader, userId, resourceId);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual T Resolve<T>(Guid userId, IPermissionAssertion<T> assertion)
        {
            var resolver = assertion.CreateResolver();
            // Null stands in for the resource, so the resolver answers for the user without tying
            // the question to a specific resource.
            return resolver.ResolvePermission(_aclLoader, userId, null);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check<T>(Guid userId, IPermissionAssertion<T> assertion, System.Predicate<T> predicate, string violationMessage)
        {
            T result = Resolve(userId, assertion);
            // The predicate decides what counts as allowed. When it returns false the caller gets
            // the supplied message as a SecurityException instead of the resolved value.
            if (!predicate(result))
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check<T>(IPermissionAssertion<T> assertion, System.Predicate<T> predicate, string violationMessage)
        {
            var user = _authenticationService.GetCurrentUser();

            // With no current user, the same SecurityException and message are thrown before any
            // resolution, so an anonymous caller cannot be told apart from one who was denied.
            if (user == null)
            {
                throw new SecurityException(violationMessage);
            }

            var userId = user.Id;

            Check(userId, assertion, predicate, violationMessage);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check<T>(Guid userId, IPermissionAssertion<T> assertion, Guid resourceId, System.Predicate<T> predicate, string violationMessage)
        {
            T result = Resolve(userId, assertion, resourceId);
            if (!predicate(result))
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check<T>(IPermissionAssertion<T> assertion, Guid resourceId, System.Predicate<T> predicate, string violationMessage)
        {
            // Unlike the overload above, the current user is read directly as an id and goes
            // straight to the resource-scoped Check.
            var userId = _authenticationService.GetCurrentUserId();
            Check(userId, assertion, resourceId, predicate, violationMessage);
        }

        ////////
        ///// IPermissionAssertion<bool> overloads
        /////

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check(Guid userId, IPermissionAssertion<bool> assertion, string violationMessage)
        {
            var result = Resolve(userId, assertion);

            // For bool assertions the result itself is the pass condition, which behaves like the
            // predicate overloads called with r => r.
            if (!result)
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check(IPermissionAssertion<bool> assertion, string violationMessage)
        {
            var userId = _authenticationService.GetCurrentUserId();
            Check(userId, assertion, violationMessage);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check(Guid userId, IPermissionAssertion<bool> assertion, Guid resourceId, string violationMessage)
        {
            var result = Resolve(userId, assertion, resourceId);

            if (!result)
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void Check(IPermissionAssertion<bool> assertion, Guid resourceId, string violationMessage)
        {
            var userId = _authenticationService.GetCurrentUserId();
            Check(userId, assertion, resourceId, violationMessage);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void CheckNot(Guid userId, IPermissionAssertion<bool> assertion, string violationMessage)
        {
            var result = Resolve(userId, assertion);

            // The test is inverted: the exception is thrown when the assertion holds, so a true
            // result blocks the caller.
            if (result)
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual void CheckNot(Guid userId, IPermissionAssertion<bool> assertion, Guid resourceId, string violationMessage)
        {
            var result = Resolve(userId, assertion, resourceId);

            if (result)
            {
                throw new SecurityException(violationMessage);
            }
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual T Resolve<T>(IPermissionAssertion<T> assertion, Guid resourceId)
        {
            // The current user id is fetched again on every call, so a change of current user
            // between calls is reflected.
            return Resolve(_authenticationService.GetCurrentUserId(), assertion, resourceId);
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public virtual T Resolve<T>(IPermissionAssertion<T> assertion)
        {
            return Resolve(_authenticationService.GetCurrentUserId(), assertion);
        }
    }
}
