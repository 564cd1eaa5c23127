/*
 * Groups content nodes by connection string, builds one data document per group through the
 * injected factory, and indexes the documents by ID so that later calls can find them by filename,
 * ID or object identity. The navigator of the first group's connection string is kept. CanOpen
 * uses it to decide whether a name that is not a known ID still belongs to this app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using IFileFormat = JaldaRex.Reporting.Interfaces.IFileFormat;

namespace Engine.Reporting.Legacy.DataAdapters
{
    class DataApp : IDataApp
    {
        /// <summary>
        /// Set once, from the first group, and never changed afterwards; it stays null when no
        /// content nodes were given.
        /// </summary>
        private string _navigator;
        /// <summary>
        /// Data documents keyed by their ID. Dictionary.Add throws on a duplicate key, so the
        /// factory must give each connection-string group a distinct ID.
        /// </summary>
        private readonly Dictionary<string, IDataDoc> _iDataDocs = new Dictionary<string, IDataDoc>();
        private readonly Support.ComposingContext _composingContext;
        private readonly DataDocFactory _dataDocFactory;

        public DataApp(IEnumerable<IContentNode> contentNodes, Support.ComposingContext composingContext, DataDocFactory dataDocFactory)
        {
            _composingContext = composingContext;
            _dataDocFactory = dataDocFactory;
            InitializeWith(contentNodes);
        }

        private void InitializeWith(IEnumerable<IContentNode> contentNodes)
        {
            // Each distinct connection string becomes one group and so one data document. For
            // example, nodes with strings A, A and B give two documents.
            var cnGroupedByConnectionString = contentNodes.GroupBy(k => k.ConnectionString);
            foreach (var k in cnGroupedByConnectionString)
            {
                // Only the first group's connection string is parsed for its navigator; the
                // navigators of later groups are never read.
                if(_navigator == null) _navigator = new DataDocConnectionString(k.Key).Navigator;
                // The factory receives the whole group, so one document covers every node that
                // shares that connection string.
                var dataDoc = _dataDocFactory(k, _composingContext);
                _iDataDocs.Add(dataDoc.ID, dataDoc);
            }
        }

        #region IDataApp Members

        bool IDataApp.CanDeriveDocInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        bool IDataApp.CanOpen(string Filename)
        {
            // A known document ID is accepted at once. Otherwise the name is parsed as a
            // connection string and accepted when its navigator equals the stored one.
            if (_iDataDocs.ContainsKey(Filename))
                return true;
            try
            {
                var cs = new DataDocConnectionString(Filename);
                return cs.Navigator == _navigator;
            }
            catch 
            {
                // Any parse failure means the name is not a connection string this app handles.
                return false;
            }
        }

        bool IDataApp.CanOpenInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        IFileFormat IDataApp.DataAppFormat
        {
            get { throw new NotImplementedException(); }
        }

        IDataDocInfo IDataApp.DeriveDocInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        IDataDoc IDataApp.GetDataDocByDocInfo(IDataDocInfo DocInfo)
        {
            throw new NotImplementedException();
        }

        IDataDoc IDataApp.Open(IDataDocInfo DocInfo, string Username, string Password)
        {
            if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
                throw new ArgumentException("Credentials not supported", "Username");

            // First looks for a stored document that is the very same object as DocInfo, which
            // matches when one object serves as both document and info. Lookup by DocInfo.ID is
            // the fallback, and the short-circuit skips it when the identity match succeeds.
            IDataDoc item = _iDataDocs.Values.FirstOrDefault(d => (object)d == (object)DocInfo);

            if(null != item || _iDataDocs.TryGetValue(DocInfo.ID, out item))
                return item;

            throw new ArgumentException("Invalid DocInfo", "DocInfo");
        }        
      
        IDataDocInfo IDataApp.OpenDocInfo(string Filename)
        {
            // Matches first on the stored infos' Filename and then treats Filename as a document
            // ID; null is returned when neither finds a document.
            var item = _iDataDocs.Values.FirstOrDefault(d => d.DocInfo.Filename == Filename);
            if (null != item || _iDataDocs.TryGetValue(Filename, out item))
                return item.DocInfo;
            return null;
        }

        void IDataApp.Run()
        {
            throw new NotImplementedException();
        }

        string IDataApp.Version
        {
            get { throw new NotImplementedException(); }
        }

        void IDataApp.Disconnect(bool Quit)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
