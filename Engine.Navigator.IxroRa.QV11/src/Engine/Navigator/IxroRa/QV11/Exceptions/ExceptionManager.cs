/*
 * Each method builds and returns a new exception without throwing it, so the caller chooses where
 * to throw it. Messages are formatted with string.Format from the arguments given, mostly from an
 * IxroRaConnectionString, a Uri or a request, and an optional inner exception is passed through
 * unchanged. The three JsonObjectExpressionNotSupportedInFunction overloads funnel into the
 * MethodBase one, so all three produce the same text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Web;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Exceptions;

namespace Engine.Navigator.IxroRa.QV11.Exceptions
{
	/// <summary>
	/// Factory for exceptions commonly thrown in class libraries.
	/// </summary>
	internal static class ExceptionManager
	{
		#region Methods

		#region 1 - exceptions in method parameters

		/// <summary>
		/// The caller's member name is filled in by the compiler when callingMemberName is omitted.
		/// The argument name appears only in the message, because ParamName is left unset.
		/// </summary>
		public static ArgumentException InvalidArgumentValue<T>(string argumentName, T argumentValue, [CallerMemberName]string callingMemberName = null)
		{
			return new ArgumentException(
					string.Format("Invalid argument value {0} for {1} in member {2}.", argumentValue, argumentName, callingMemberName)
			);
		}

		public static ArgumentException InvalidDocumentPath(
			IxroRaConnectionString connectionString,
			Exception exception = null)
		{
			// ParamName is the literal "connectionString", and the inner exception, if any, keeps
			// the original failure; a null connectionString fails with NullReferenceException
			// while the message is built.
			return new ArgumentException(
					string.Format("Invalid connection string parameter DocumentPath: {0}.", connectionString.DocumentPath),
					"connectionString",
					exception
			);
		}

		#endregion 1 - exceptions in method parameters

		#region 2 - exceptions in execution

		public static InvalidOperationException IxroRaServerHasInvalidLicenseOrNoDocuments(Uri serverUrl)
		{
			// AbsoluteUri throws InvalidOperationException for a relative Uri, so serverUrl must
			// be absolute.
			return new InvalidOperationException(
					string.Format("IxroRa Server license is not valid or server has no documents: {0}.", serverUrl.AbsoluteUri)
			);
		}

		public static FileNotFoundException DocumentPathNotFound(
			IxroRaConnectionString connectionString,
			Exception exception = null)
		{
			// DocumentPath goes both into the message and into FileName, so handlers can read the
			// missing path from the exception itself.
			return new FileNotFoundException(
					string.Format("Connection string document not found: {0}.", connectionString.DocumentPath),
					connectionString.DocumentPath,
					exception
			);
		}

		public static InvalidOperationException InvalidConnectionType()
		{
			return new InvalidOperationException(
					"Connection type is invalid."
			);
		}

		public static InvalidOperationException InvalidOperationOrAccessDenied(
			IxroRaConnectionString connectionString,
			Exception exception = null)
		{
			// A blank or whitespace Username means no credential part is added to the message.
			var credentialsMessage = string.IsNullOrWhiteSpace(connectionString.Username) ?
				null :
				string.Format("the credentials for {0} are not valid", connectionString.Username);

			var accessRightsMessage = string.IsNullOrWhiteSpace(connectionString.Identity) ?
				null :
				string.Format("the user {0} does not have access to the document", connectionString.Identity);

			var message =
				string.Format("IxroRa is not able to open the document {0}", connectionString.DocumentPath);

			// Only the parts that exist are joined. For example, with Username "u1" and a blank
			// Identity, the result is "IxroRa is not able to open the document D or the
			// credentials for u1 are not valid." If both parts exist they are joined as "D,
			// <access> or <credentials>." If neither exists, the bare message is used without a
			// final period.
			message =
				(credentialsMessage == null) && (accessRightsMessage == null) ? message :
				(credentialsMessage != null) && (accessRightsMessage != null) ? string.Format("{0}, {1} or {2}.", message, accessRightsMessage, credentialsMessage) :
				string.Format("{0} or {1}.", message, accessRightsMessage ?? credentialsMessage);

			return new InvalidOperationException(
					message,
					exception
			);
		}

		public static FileNotFoundException IxroRaWebServerNotFound(IxroRaConnectionString connectionString, Exception exception = null)
		{
			// The message names the cluster id, while FileName still carries DocumentPath.
			return new FileNotFoundException(
					string.Format("IxroRa Web Server not found: {0}.", connectionString.GetClusterId()),
					connectionString.DocumentPath,
					exception
			);
		}

		public static InvalidOperationException IxroRaWebServerHasNoEnginesConfiguredThatCanAccessDocument(IxroRaConnectionString connectionString, Exception exception = null)
		{
			return new InvalidOperationException(
					string.Format("IxroRa Web Server {0} has no IxroRa Server that can access or load the document {1}.", connectionString.GetClusterId(), connectionString.GetDocumentPath()),
					exception
			);
		}

		public static InvalidOperationException IxroRaWebServerHasNoQVSCluster(IxroRaConnectionString connectionString, Exception exception = null)
		{
			return new InvalidOperationException(
					string.Format("IxroRa Web Server {0} has no IxroRa Server cluster set up correctly.", connectionString.GetClusterId()),
					exception
			);
		}

		public static System.ServiceModel.EndpointNotFoundException IxroRaServerClusterNotFound(Guid qvsClusterId, Exception exception = null)
		{
			// The Guid is printed in its default hyphenated form.
			return new System.ServiceModel.EndpointNotFoundException(
					string.Format("IxroRa Server not found: {0}.", qvsClusterId),
					exception
			);
		}

		public static Exception InvalidServerUrl(Uri serverUrl, string paramName = null)
		{
			// With no paramName the problem is reported as a state error
			// (InvalidOperationException); with one it becomes an ArgumentException that names
			// that parameter. The cast gives the conditional a common type, which is why the
			// return type is Exception.
			return
				paramName == null ?
				(Exception)new InvalidOperationException(
					string.Format("The server url \"{0}\" is invalid.", serverUrl)
				) :
				new ArgumentException(
					string.Format("The server url \"{0}\" is invalid.", serverUrl),
					paramName
				);
		}

		public static InvalidOperationException ReloadFailed(string errors = null, Exception exception = null)
		{
			// Only null selects the "unknown reason" text; an empty string still takes the second
			// branch, after a blank line.
			return new InvalidOperationException(
				errors == null ?
				"IxroRa reload failed for an unknown reason." :
				string.Format("IxroRa reload failed for the followin reasons:\n\n{0}.", errors),
				exception);
		}

		public static NotSupportedException NotSupportedRequestParameter<TParam>(BaseContentNodeRequest request, string paramName, TParam paramValue)
		{
			// The request's runtime type is reported, not the declared BaseContentNodeRequest
			// type.
			return new NotSupportedException(
					string.Format("IxroRa cannot fullfill request {0} of type {1} because the parameter {2} has an unsupported value of {3}.", 
					request.RequestId, request.GetType(), paramName, paramValue)
			);
		}

		public static DuplicateNameException DuplicateBookmarkName(string bookmarkName, Exception exception = null)
		{
			return new DuplicateNameException(
					string.Format("Found two or more bookmark with name {0}.", bookmarkName),
					exception
			);
		}

		public static NotSupportedException JsonObjectExpressionNotSupportedInFunction(MethodBase functionMethodInfo)
		{
			// The null-conditional lets a null MethodBase through, in which case the function name
			// prints as empty.
			return new NotSupportedException(
					string.Format("Function {0} does not support as parameter a JSON object.", functionMethodInfo?.Name)
			);
		}

		public static NotSupportedException JsonObjectExpressionNotSupportedInFunction(Expression<Action<IxroRaExpressions>> functionMethodSelector)
		{
			// Resolves the method named in the lambda, so callers can point at a
			// IxroRaExpressions member without a string. It then defers to the MethodBase
			// overload so the message stays the same.
			var methodInfo = ReflectionUtils.GetMedthodInfo(functionMethodSelector);
			return JsonObjectExpressionNotSupportedInFunction(methodInfo);
		}

		/// <summary>
		/// Same as the Action-based overload but for a MethodSelector lambda; both resolve the
		/// method and defer to the MethodBase overload.
		/// </summary>
		public static NotSupportedException JsonObjectExpressionNotSupportedInFunction(Expression<ReflectionUtils.MethodSelector<IxroRaExpressions>> functionMethodSelector)
		{
			// GetMedthodInfo is called under its existing spelling.
			var methodInfo = ReflectionUtils.GetMedthodInfo(functionMethodSelector);
			return JsonObjectExpressionNotSupportedInFunction(methodInfo);
		}

		public static NotSupportedException CachingPropertyShouldNotCacheIxroRaTypes()
		{
			// The message is fixed and needs no input.
			return new NotSupportedException(
					string.Format("IxroRaCachingProperty should not try to cache IxroRa interface or class types instances.")
			);
		}

		public static NotSupportedException UnsupportedSheetObjectType(short objectType)
		{
			// The numeric type code is printed as it is.
			return new NotSupportedException(
					string.Format("Sheet object of type {0} is unsupported.", objectType)
			);
		}

		public static NotSupportedException ColumnNotSupportedForDatasetNode(IxroRaColumn column)
		{
			return new NotSupportedException(
					string.Format("The column with Id \"{0}\" is not supported as FieldNode inside a DatasetNode.", column.Id)
			);
		}

		public static NotSupportedException BookmarkIsNotSupported(IxroRaBookmark bookmark)
		{
			// ObjectLocation is printed as the "type" part of the message.
			return new NotSupportedException(
					string.Format("Bookmark {0} of type {1} is not supported.",
					bookmark.Id, bookmark.ObjectLocation)
			);
		}

		public static NotSupportedException ExportAsColumnsNotSupportedException(IxroRaObject ixroRaObject)
		{
			return new NotSupportedException(
					string.Format("Object {0} cannot be exported as columns.", ixroRaObject.ObjectId)
			);
		}

		/// <summary>
		/// The exception is given the document's connection string and the instant from
		/// GetLastUpdateInstant(false), plus the optional inner exception.
		/// </summary>
		public static NavigatorCacheInvalidException NavigatorCacheIsInvalid(IxroRaDocument doc, Exception exception = null)
		{
			return new NavigatorCacheInvalidException(
					doc.ConnectionString, doc.GetLastUpdateInstant(false), exception);
		}

		public static TimeoutException MachineIsNotReachableBeforeTimeoutExpiration(Uri url, TimeSpan timeout, Exception innerException = null)
		{
			return new TimeoutException(
					string.Format("{0} can not be reached within the specified time interval of {1}.", url.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped), timeout),
					innerException
			);
		}

		public static ArgumentException ClusterDoesNotExists(IxroRaConnectionString connectionString)
		{
			// ParamName is left unset here, unlike InvalidDocumentPath.
			return new ArgumentException(
					string.Format("The cluster id {0} does not exist in the configuration of the specfied IxroRa Management Service.", connectionString.GetClusterId())
			);
		}

		public static InvalidOperationException UserIsNotAdministrator(WindowsIdentity identity)
		{
			// Name is read from the WindowsIdentity, so identity must be non-null.
			return new InvalidOperationException(
					string.Format("The user {0} is not a local machine administrator.", identity.Name)
			);
		}

		/// <summary>
		/// Creates a <see cref="TimeoutException"/> for a server that did not answer before the timeout expired.
		/// </summary>
		public static TimeoutException ServerDidNotAnswerBeforeTimeoutExpiration(Uri url, TimeSpan timeout, Exception innerException = null)
		{
			// This uses the same host-and-port format as
			// MachineIsNotReachableBeforeTimeoutExpiration; only the wording differs.
			return new TimeoutException(
					string.Format("{0} did not answer before the expiration of the timeout interval of {1}.", url.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped), timeout),
					innerException
			);
		}

		public static InvalidOperationException FailedToOpenIxroRa()
		{
			// The message is fixed, with no inner exception and no context.
			return new InvalidOperationException("Failed to open a IxroRa instance.");
			
		}

		#endregion 2 - exceptions in execution

		#endregion Methods
	}
}
