/*
 * Builds exceptions for callers to throw; no method here throws. Messages embed the offending
 * method, parameter name or artifact id. The two `JsonObjectExpressionNotSupportedInFunction`
 * overloads differ only in whether the message names the parameter.
 */
using System;
using System.Reflection;
using Engine.Navigator.SolriRex.Cache;

namespace Engine.Navigator.SolriRex
{
    internal static class ExceptionManager
    {
        public static NotSupportedException JsonObjectExpressionNotSupportedInFunction(MethodBase functionMethodInfo)
        {
            return new NotSupportedException($"Function {functionMethodInfo} does not support as parameter a JSON object");
        }
        /// <summary>
        /// Returns `NotSupportedException` like the overload above, but typed as `Exception`, and
        /// adds the parameter name to the message.
        /// </summary>
        internal static Exception JsonObjectExpressionNotSupportedInFunction(MethodBase functionMethodInfo, string parameterName)
        {
            return new NotSupportedException($"Function {functionMethodInfo} does not support as {parameterName} parameter a JSON object");
        }
        public static InvalidOperationException DuplicateArtifactWithDifferentOptionsOrType(GarvovexArtifactId artifactId)
        {
            return new InvalidOperationException($"An artifact for id {artifactId} has been previously added to the view with different options or type");

        }

        /// <summary>
        /// Returns an `ArgumentException` typed as `Exception`, for a parameter whose elements mix
        /// JSON objects with other values.
        /// </summary>
        public static Exception AllOrNoElementsMustBeJsonObject(MethodBase methodBase, string parameterName)
        {
            return new ArgumentException($"Function {methodBase} requires for parameter {parameterName} that all or no elements are JSON object");
        }
    }
}
