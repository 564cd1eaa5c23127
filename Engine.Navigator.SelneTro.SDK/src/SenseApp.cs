/*
 * Wraps one connected app handle, which the host assigns through the internal App setter after
 * construction, and exposes it through the document interface used by the formula and set-analysis
 * layers. Expression evaluation, formula writing and field access all go straight to that handle
 * or to helper objects bound to this instance. Variable, field and sheet lists are fetched lazily
 * on first request and then reused for the life of the object. App must be set before any member
 * that reads it is called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.SelneTro.SDK.Expressions;
using Engine.Navigator.SelneTro.SDK.Extensions;
using Engine.Navigator.SelneTro.SDK.Rendering;
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing.Filters;
using SelneTro.Client;
using SelneTro.Client.Visualizations;

namespace Engine.Navigator.SelneTro.SDK
{
    public class SenseApp : ISenseApp, IGarvovexDocument<SelneTroExpressions, SenseApp, SelneTroField>
    {
        public NPLog Log { get { return _log; } }
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SenseNavigator));

        private readonly ConcurrentDictionary<string, VariableObjectViewListContainer> _variables = new ConcurrentDictionary<string, VariableObjectViewListContainer>();
        private readonly ConcurrentDictionary<string, IAppField> _fields = new ConcurrentDictionary<string, IAppField>();
        private readonly ConcurrentDictionary<string, IVisualizationBase> _sheetObjects = new ConcurrentDictionary<string, IVisualizationBase>();

        private readonly SelneTroConnectionString _connectionString;
        private readonly Process _process;

        private Uri _engineUri;
        private IApp _app;
		
		private IVariableList _variableList = null;
        private IFieldList _fieldList = null;
		private ISheetList _sheetList = null;
        private IList<ISheet> _sheets = null;

        /// <summary>
        /// Only stores the connection string and render timeout; App, EngineUri, MashupServer and
        /// SessionToken are all left unset here.
        /// </summary>
        public SenseApp(SelneTroConnectionString connectionString, int renderRequestOverallTimeoutMSec)
        {
            _connectionString = connectionString;
            RenderRequestOverallTimeoutMSec = renderRequestOverallTimeoutMSec;
        }

        public SelneTroConnectionString GetConnectionString()
        {
            return _connectionString;
        }

        public Uri EngineUri { get => _engineUri; set => _engineUri = value; }
        public IApp App { get => _app; internal set => _app = value; }
        public Process Process { get { return _process; } }
        public AbstractMashup MashupServer { get; internal set; }
        /// <summary>
        /// Each read calls New(this), so every access yields a fresh identifier bound to this app
        /// rather than a shared instance.
        /// </summary>
        public GarvovexSetAnalysis<SelneTroExpressions, SelneTroSetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>.Identifier SetAnalysis => GarvovexSetAnalysis<SelneTroExpressions, SelneTroSetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>.New(this);
        public string SessionToken { get; set; }
        public int RenderRequestOverallTimeoutMSec { get; set; }

        public string GetAppId()
        {
            // Walks App.Session.Session.AppIdentifier, so it depends on App and its session chain
            // already being populated.
            return this.App.Session.Session.AppIdentifier.AppId;
        }

		public string WriteFormula(Expression<GarvovexExpressions<SelneTroExpressions, GarvovexSetAnalysis<SelneTroExpressions, SelneTroSetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>.SetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>.IxroRaFormula> formula)
        {
            // A new expressions helper bound to this app is built per call, so no formula state
            // carries over between calls.
            var expressions = new SelneTroExpressions(this);
            return expressions.WriteFormula(formula);
        }

        public FilterFieldValue EvaluateEx(string expression)
        {
            var outcome = this.App.EvaluateEx(expression);
            return outcome.ToFilterFieldValue();
        }

        public IVariableList GetVariableList()
        {
            // Fetched from the engine on the first call only; later calls return the same list
            // even if the app's variables change.
            return _variableList ?? (_variableList = this.App.GetVariableList());
        }

        public IFieldList GetFieldList()
        {
            if (_fieldList == null)
            {
                _fieldList = this.App.GetFieldList();

                // ShowHidden is set inside the SuspendedLayout scope, which is disposed right
                // after, so the cached list also covers hidden fields.
                using (_fieldList.SuspendedLayout)
                {
                    _fieldList.Properties.FieldListDef.ShowHidden = true;
                }
            }

            return _fieldList;
        }

		public ISheetList GetSheetList()
        {
			return _sheetList ?? (_sheetList = this.App.GetSheetList());
        }

        public IEnumerable<ISheet> GetSheets()
        {
            // ToList runs the engine enumeration once, so later calls reuse the stored list
            // instead of enumerating again.
            return _sheets ?? (_sheets = this.App.GetSheets().ToList());
        }

        public IxroRaFieldValue Evaluate(string expressionToEvaluate)
        {
            // Makes the same engine call as EvaluateEx and differs only in converting the outcome
            // to an IxroRaFieldValue.
            var outcome = this.App.EvaluateEx(expressionToEvaluate);
            return outcome.ToIxroRaFieldValue();
        }

        SelneTroExpressions IGarvovexDocument<SelneTroExpressions, SenseApp, SelneTroField>.Expressions
        {
            get
            {
                // Explicit interface member that returns a new helper on each read, matching
                // WriteFormula.
                return new SelneTroExpressions(this);
            }
        }

        public SelneTroField GetField(string fieldName)
        {
            // Builds a new wrapper per call without checking that the field exists.
            return new SelneTroField(this, fieldName);
        }
    }
}
