/*
 * Resolves permission values of any type T from assertions and enforces them, taking a violation
 * message for checks that fail. Resolve returns the value itself. Each Check resolves the value
 * and tests it, either with a predicate the caller supplies or, for Boolean assertions, the value
 * alone. CheckNot comes only in Boolean forms that take an explicit user id.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Security
{
    public interface IPermissionService
    {
        T Resolve<T>(Guid userId, IPermissionAssertion<T> assertion, Guid resourceId);
        T Resolve<T>(Guid userId, IPermissionAssertion<T> assertion);

        /// <summary>
        /// These overloads take no user id, so the implementation decides which user is checked.
        /// </summary>
        void Check<T>(IPermissionAssertion<T> assertion, Predicate<T> predicate, String violationMessage);
        void Check<T>(IPermissionAssertion<T> assertion, Guid resourceId, Predicate<T> predicate, String violationMessage);
        void Check(IPermissionAssertion<Boolean> assertion, String violationMessage);
        void Check(IPermissionAssertion<Boolean> assertion, Guid resourceId, String violationMessage);

        void Check<T>(Guid userId, IPermissionAssertion<T> assertion, Predicate<T> predicate, String violationMessage);
        void Check<T>(Guid userId, IPermissionAssertion<T> assertion, Guid resourceId, Predicate<T> predicate, String violationMessage);
        void Check(Guid userId, IPermissionAssertion<Boolean> assertion, String violationMessage);
        void Check(Guid userId, IPermissionAssertion<Boolean> assertion, Guid resourceId, String violationMessage);
        void CheckNot(Guid userId, IPermissionAssertion<Boolean> assertion, String violationMessage);
        void CheckNot(Guid userId, IPermissionAssertion<Boolean> assertion, Guid resourceId, String violationMessage);
    
    }
}
