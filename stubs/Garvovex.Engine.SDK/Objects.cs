// Stands in for the object model of the SelneTro engine .NET SDK (Garvovex.Engine): locations,
// sessions, apps, fields, generic objects and hypercube pagers, answered from the stand-in data
// in Data.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Garvovex.Engine
{
    public class NxPage
    {
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Rect
    {
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Point
    {
        public int x;
        public int y;
    }

    public class Size { public int cx; public int cy; }

    public class NxSimpleValue { public string Text { get; set; } public double Num { get; set; } }

    public interface INxAttributeExpressionValues { IEnumerable<NxSimpleValue> Values { get; } }

    public class NxAttributeExpressionValues : INxAttributeExpressionValues
    {
        public IEnumerable<NxSimpleValue> Values { get; set; } = new NxSimpleValue[0];
    }

    public class NxCell
    {
        public string Text { get; set; }
        public double Num { get; set; } = double.NaN;
        public bool IsNull { get; set; }
        public INxAttributeExpressionValues AttrExps { get; set; }

        public bool IsNumeric() => !double.IsNaN(Num);

        internal static NxCell From(JToken t)
            => t == null || t.Type == JTokenType.Null ? new NxCell { IsNull = true, Text = "-" }
               : new NxCell { Text = AppData.Text(t), Num = AppData.Num(t) };
    }

    public class NxCellRows : List<NxCell>
    {
        public NxCellRows(IEnumerable<NxCell> cells) : base(cells) { }
    }

    public class NxDataPage
    {
        public IEnumerable<NxCellRows> Matrix { get; set; }
        public Rect Area { get; set; }

        internal static NxDataPage Cut(IList<NxCell[]> rows, NxPage page)
        {
            var matrix = rows.Skip(page.Top).Take(page.Height)
                .Select(r => new NxCellRows(r.Skip(page.Left).Take(page.Width == 0 ? r.Length : page.Width))).ToList();
            return new NxDataPage
            {
                Matrix = matrix,
                Area = new Rect { Top = page.Top, Left = page.Left, Height = matrix.Count, Width = matrix.Count == 0 ? 0 : matrix[0].Count },
            };
        }
    }

    public class FieldValue
    {
        public bool IsNumeric { get; set; }
        public double Number { get; set; }
        public string Text { get; set; }
    }

    public class NxFieldDescription
    {
        public string Name { get; set; }
        public bool IsSystem { get; set; }
    }

    public class FieldDescription : NxFieldDescription
    {
        public IEnumerable<string> Tags { get; set; }
        public bool IsNumeric { get; set; }
        public int Cardinal { get; set; }
    }

    public interface IAppIdentifier
    {
        string AppId { get; }
        string AppName { get; }
    }

    internal class AppIdentifier : IAppIdentifier
    {
        public string AppId { get; set; }
        public string AppName { get; set; }
    }

    public interface ISession
    {
        IAppIdentifier AppIdentifier { get; }
        string SessionToken { get; }
    }

    public class Session : ISession
    {
        public IAppIdentifier AppIdentifier { get; private set; }
        public string SessionToken { get; private set; }

        public static ISession WithApp(IAppIdentifier appIdentifier, string sessionToken = null)
            => new Session { AppIdentifier = appIdentifier, SessionToken = sessionToken ?? Guid.NewGuid().ToString() };
    }

    // The session an app or object belongs to.
    public class AppSession
    {
        public ISession Session { get; internal set; }
        public IApp App { get; internal set; }
        public CancellationToken CancellationToken => CancellationToken.None;
        public string SessionToken => Session.SessionToken;
    }

    public interface ILocation
    {
        bool IsVersionCheckActive { get; set; }
        Uri ServerUri { get; }
        IEnumerable<IAppIdentifier> GetAppIdentifiers();
        IHub Hub(ISession session = null);
        IAppIdentifier AppWithId(string appId, bool create = false);
    }

    public interface IHub : IDisposable
    {
        IApp OpenApp(string appId, bool noData = false);
    }

    public class Location : ILocation
    {
        internal bool Connected;
        internal string UserDirectory, UserId;

        public bool IsVersionCheckActive { get; set; } = true;
        public Uri ServerUri { get; private set; }

        public static ILocation FromUri(Uri uri) => new Location { ServerUri = uri };

        internal void CheckConnected()
        {
            if (!Connected) throw new InvalidOperationException("The location has no connection; call AsDirectConnection first.");
        }

        public IEnumerable<IAppIdentifier> GetAppIdentifiers()
        {
            CheckConnected();
            return AppData.All().Select(a => new AppIdentifier { AppId = a.Id, AppName = a.Name }).ToList();
        }

        public IHub Hub(ISession session = null)
        {
            CheckConnected();
            return new HubConnection(this, session);
        }

        public IAppIdentifier AppWithId(string appId, bool create = false)
            => GetAppIdentifiers().FirstOrDefault(a => string.Equals(a.AppId, appId, StringComparison.OrdinalIgnoreCase))
               ?? (create ? new AppIdentifier { AppId = appId } : null);
    }

    internal class HubConnection : IHub
    {
        readonly Location _location;
        readonly ISession _session;

        public HubConnection(Location location, ISession session) { _location = location; _session = session; }

        public IApp OpenApp(string appId, bool noData = false)
        {
            var data = AppData.Open(appId);
            if (noData) data.Rows.Clear();
            return new App(data, _session ?? Session.WithApp(new AppIdentifier { AppId = data.Id, AppName = data.Name }));
        }

        public void Dispose() { }
    }

    public static class LocationExtensions
    {
        public static void AsDirectConnection(this ILocation location, string userDirectory, string userId, bool accessTokenHeaderNeeded = false, bool isPersistent = false, X509Certificate2Collection certificates = null)
        {
            var l = (Location)location;
            l.UserDirectory = userDirectory;
            l.UserId = userId;
            l.Connected = true;
        }
    }

    public interface IQixClassBase { }

    public interface IChangeNotifier
    {
        event EventHandler Changed;
    }

    public abstract class QixClassBase : IQixClassBase, IChangeNotifier
    {
        public AppSession Session { get; internal set; }
        public event EventHandler Changed;
        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
