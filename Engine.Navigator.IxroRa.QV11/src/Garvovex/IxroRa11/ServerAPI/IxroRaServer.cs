using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Engine.Navigator.IxroRa;
using Engine.Navigator.IxroRa.QV11.Exceptions;

namespace Garvovex.IxroRa11.ServerAPI
{
	/// <summary>
	/// Holds one admin connection to the server named by the URL host. After Dispose, every public
	/// call throws ObjectDisposedException.
	/// </summary>
	internal class IxroRaServer : IDisposable
	{
		readonly Uri _serverUrl;
		QvServer _server;

		public IxroRaServer(Uri serverUrl)
		{
			_serverUrl = serverUrl;
			// Only the host is taken from the URL, and the scheme picks the third constructor
			// flag. A "qvps" URL in any letter case sets it to true, and every other scheme sets
			// it to false.
			_server = new QvServer(serverUrl.Host, QvServer.Mode.Admin, string.Equals(serverUrl.Scheme, "qvps", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Because of the finalizer, the connection is released even if callers never dispose.
		/// </summary>
		~IxroRaServer()
		{
			Dispose();
		}

		public Uri ServerUrl { get { return _serverUrl; } }

		public void Dispose()
		{
			// The exchange makes Dispose idempotent and thread-safe. Only one caller, or the
			// finalizer, gets the non-null instance and disposes it.
			var server = Interlocked.Exchange(ref _server, null);
			if (server == null)
				return;

			server.Dispose();
		}

		/// <summary>
		/// Returns the SID strings of the user's Windows groups plus any extra groups. The result
		/// is used to decide which documents or ticket the user receives.
		/// </summary>
		string[] GetGroupsSids(string userName, string[] optionalGroups)
		{
			//Given that we should interop with other engines, once the API is "ready", we might expect UPN usernames or any other type of IIdentity.
			//After the next two lines the assumption will be that any userName is a valid WINDOWS userName in the DOMAIN\USER or DOMAIN\FIRSTNAME LASTNAME (or any other weird windows username that has space).
			var parts = userName.Split('\\');
			// A name with no backslash, such as "alice", is rejected before any identity lookup.
			if (parts.Length < 2)
				throw ExceptionManager.InvalidArgumentValue("userName", userName, "GetGroupsSids");
			// Everything after the first backslash is rejoined. "DOM\a\b" becomes domain "DOM" and
			// user "a\b".
			parts = new[] { parts[0], String.Join(@"\", parts.Skip(1)) };
			// WindowsIdentity is built from a "user@domain" string, so "DOM\alice" becomes
			// "alice@DOM".
			var windowsIdentity = new WindowsIdentity(String.Format(CultureInfo.InvariantCulture, @"{1}@{0}", parts[0], parts[1]));
			var implicitGroups = (windowsIdentity.Groups ?? Enumerable.Empty<IdentityReference>()).Select(i => (SecurityIdentifier)i.Translate(typeof(SecurityIdentifier)));
			// An entry with a backslash is treated as "DOMAIN\group" and resolved through
			// NTAccount. Any other entry must already be a SID string, or the SecurityIdentifier
			// constructor throws.
			var explicitGroups = (optionalGroups ?? new string[0]).Select(g => g.Contains(@"\") ? (SecurityIdentifier)new NTAccount(g).Translate(typeof(SecurityIdentifier)) : new SecurityIdentifier(g));
			// Union removes groups that appear both implicitly and explicitly, comparing
			// SecurityIdentifier values.
			return implicitGroups.Union(explicitGroups).Select(gi => gi.Value).ToArray();
		}

		public string GetTicket(string userName, string[] optionalGroups)
		{
			if (_server == null)
				throw new ObjectDisposedException(GetType().Name);
			var groupsToSearch = GetGroupsSids(userName, optionalGroups);
			return _server.Global.GetTicket(userName, groupsToSearch, false);
		}

		/// <summary>
		/// Walks the folder tree recursively and returns one absolute URI per file, sorted by its
		/// IxroRa URI string.
		/// </summary>
		Uri[] FlattenFolderEntryAsUris(FolderEntry folderEntry)
		{
			// The delegate is declared as null first so the lambda can refer to itself for the
			// recursion.
			Func<FolderEntry, string[]> getDocs = null;
			// A file path is its folder path combined with the file path. Union also removes the
			// same path reached twice.
			getDocs = folder => folder.Files.Select(file => Path.Combine(folder.Path, file.Path)).Union(folder.Folders.SelectMany(getDocs)).ToArray();
			// Each relative path is resolved against the server URL, so a leading slash in a path
			// replaces the whole URL path.
			return (from doc in getDocs.Invoke(folderEntry)
						 select new Uri(_serverUrl, doc)).OrderBy(doc => doc.ToIxroRaUriString()).ToArray();
		}

		public Uri[] GetDocuments()
		{
			if (_server == null)
				throw new ObjectDisposedException(GetType().Name);
			// Lists the documents through both categories and folders. Union in the flattening
			// step removes any document listed under both.
			var result = _server.Global.GetDocListEx(DocumentListType.Category | DocumentListType.Folder);
			return FlattenFolderEntryAsUris(result.TopFolder);
		}

		public Uri[] GetDocumentsForUser(string userName, string[] optionalGroups)
		{
			if (_server == null)
				throw new ObjectDisposedException(GetType().Name);
			var groupsToSearch = GetGroupsSids(userName, optionalGroups);
			// The SID list from GetGroupsSids is passed along with the user name to the admin list
			// for that user.
			var result = _server.Global.GetAdminDocListForUser(userName, DocumentListType.Category | DocumentListType.Folder, groupsToSearch, false);
			return FlattenFolderEntryAsUris(result.TopFolder);
		}

		/// <summary>
		/// Checks that the server is reachable by making a cheap authenticated call. It throws if
		/// the call fails and returns nothing.
		/// </summary>
		public void Ping()
		{
			if (_server == null)
				throw new ObjectDisposedException(GetType().Name);
			_server.Global.GetAuthenticatedUser();
		}
	}
}
