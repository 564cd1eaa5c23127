using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Support;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    using global::Engine.Reporting.Support;

    using global::JaldaRex.Reporting;
    using global::JaldaRex.Reporting.Interfaces;
    using global::JaldaRex.Reporting.Support;

    using global::Garvovex.Printing.Trees.Content;

    using global::Garvovex.Reporting.Reports.Tree;
    using global::Garvovex.Reporting.Reports.Tree.Content;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     Collection of apps that wraps calls creation process
    ///     As for legacy engine there is no information about application - create all the apps from office report
    /// </summary>
    internal class DataApps : IDataApps, IDataAppList, IBaseList
    {
        private readonly List<IDataApp>         _iDataApps = new List<IDataApp>();
        private readonly ComposingContext _composingContext;
        private readonly IDataAppFactory _iDataAppFactory;

        public DataApps(OfficeReportNode officeReportNode, ComposingContext composingContext, IDataAppFactory iDataAppFactory)
        {
            _composingContext = composingContext;
            _iDataAppFactory = iDataAppFactory;
            InitializeWith(officeReportNode);
        }

        private void InitializeWith(OfficeReportNode officeReportNode)
        {
            // Every node in the report's content tree is visited, and nodes are grouped by the
            // navigator of their parsed connection string, so each distinct connection yields
            // exactly one data app. An empty tree yields no apps.
            var dataApps = from n in LinqExtensions
                           .Y<ContentNode>(officeReportNode, tn => tn.HasChildren ? tn.Children : null)
                           .OfType<IContentNode>()
                           group n by new DataDocConnectionString(n.ConnectionString).Navigator;
            // Each group is passed to the factory together with the shared composing context, so
            // all created apps belong to the same report generation.
            _iDataApps.AddRange(dataApps.Select(appContentNodeGroup => _iDataAppFactory(appContentNodeGroup, _composingContext)));
        }

        private IDataApp GetDataAppByFileName(string filename, bool raiseError)
        {
            // The first app that reports it can open the name wins, so the order of groups decides
            // which app handles a name that several apps accept.
            var res = _iDataApps.FirstOrDefault(a => a.CanOpen(filename));
            // When raiseError is false, an unknown filename returns null instead of throwing
            // ArgumentException.
            if (res != null || !raiseError)
            {
                return res;
            }

            throw new ArgumentException("Unsupported filename", nameof(filename));
        }

        //// --- Not relevant for new engine

        public void RegisterDataAppGenerator(IDataAppGenerator App)
        {
            throw new NotImplementedException();
        }

        #region --- IDataApps

        IDataAppList IDataApps.DataApps
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The apps have no lifetime managed here, so there is nothing to disconnect.
        /// </summary>
        void IDataApps.DisconnectAll(bool QuitWherePossible)
        {
            // No operation
        }        

        IDataApp IDataApps.GetDataAppByIID(Guid IID)
        {
            // Returns null when no app answers the interface id.
            return _iDataApps.FirstOrDefault(app => app.UnknownIs(IID));
        }

        IDataDoc IDataApps.GetDataDocByDocInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards a request for information about already cached documents to all connected applications via their IDataApp interface.
        /// </summary>
        /// <param name="ID">A string with information identifying the document to test.</param>
        /// <returns>A new docinfo object if the document has cached information, otherwise NULL.</returns>
        IDataDoc IDataApps.GetDataDocByID(string ID)
        {
            // Lookup without raising, so an ID that no app can open yields null rather than an
            // exception.
            var app = this.GetDataAppByFileName(ID, false);
            if (app == null)
            {
                return null;
            }

            var dataDocInfo = app.OpenDocInfo(ID);
            // The document is opened with empty username and password.
            return dataDocInfo != null
                       ? app.Open(dataDocInfo, "", "")
                       : null;
        }

        IDataDoc IDataApps.Open(IDataDocInfo DocInfo, string Username, string Password)
        {
            throw new NotImplementedException();            
        }

        IDataDocInfo IDataApps.OpenDerivedDocInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attempts to reconstruct a docinfo for a document.
        /// </summary>
        /// <param name="Filename">A string with information identifying the document.</param>
        /// <returns>An open docinfo for the document if an app can open it, otherwise throws NotSupportedException.</returns>
        IDataDocInfo IDataApps.OpenDocInfo(string Filename)
        {
            // Unlike GetDataDocByID, a name that no app can open throws NotSupportedException
            // instead of returning null.
            var app = _iDataApps.FirstOrDefault(a => a.CanOpen(Filename));
            if (app != null)
            {
                return app.OpenDocInfo(Filename);
            }

            throw new NotSupportedException();
        }

        void IDataApps.RegisterDataApp(IDataApp App)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region --- IDataAppList

        int IDataAppList.Count
        {
            get
            {
                return _iDataApps.Count;
            }
        }

        IDataApp this[int Index]
        {
            get
            {
                return _iDataApps[Index];
            }
        }
        #endregion

        #region --- IBaseList Members

        int IBaseList.Count
        {
            get { return _iDataApps.Count; }
        }
        #endregion
    }
}
