/*
 * Builds filter functions in two curried steps: a reducer turns a fresh Context over _doc plus one
 * or two arguments into a Dual, and a later-supplied resulter maps that Dual to the final result.
 * The two overloads differ only in arity.
 */
using System;
using System.Collections.Concurrent;
using NodaTime;
using NodaTime.TimeZones;
using Newtonsoft.Json;

namespace Engine.Navigator.SolriRex.Expressions {
    public partial class GarvovexExpressions<TGarvovexExpressionContext,TGarvovexSetAnalysis,TGarvovexDocument,TGarvovexField,TGarvovexVariable,TGarvovexHelper> : GarvovexExpressions, IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext,TGarvovexSetAnalysis,TGarvovexDocument,TGarvovexField,TGarvovexVariable,TGarvovexHelper>
        where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()  {

        /// <summary>
        /// _doc is read each time the returned function runs, not when makeFilter is called. So a
        /// changed _doc affects filters built earlier.
        /// </summary>
        public Func<Func<Dual, TResult>, Func<T, TResult>> makeFilter<T, TResult>(Func<IContext, T, Dual> reducer) {
            return resulter => arg => resulter(reducer(new Context(_doc), arg));
        }

        /// <summary>
        /// Arguments reach the reducer in order (arg1, arg2) behind the new Context, matching the
        /// one-argument overload.
        /// </summary>
        public Func<Func<Dual, TResult>, Func<T1, T2, TResult>> makeFilter<T1, T2, TResult>(Func<IContext, T1, T2, Dual> reducer) {
            return resulter => (arg1, arg2) => resulter(reducer(new Context(_doc), arg1, arg2));
        }
    }
}
