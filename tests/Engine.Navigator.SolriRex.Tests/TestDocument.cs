/*
 * Test doubles for the expression layer. TestDocument hands each formula it is asked to a supplied
 * function and logs the formula text in Evaluated. It creates one TestField per field name and
 * caches it, and builds a new TestExpressions over itself on every read of Expressions. TestField
 * and TestVariable carry only a name, and a field's expression id is that name quoted through
 * TestHelper.Default. The long generic argument lists bind the SolriRex expression and
 * set-analysis types to these test classes.
 */
using System;
using System.Collections.Generic;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;

namespace Engine.Navigator.SolriRex.Tests
{
    public class TestHelper : GarvovexHelper<TestHelper>
    {
    }

    public class TestExpressions : GarvovexExpressions<TestExpressions, GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>.SetAnalysis, TestDocument, TestField, TestVariable, TestHelper>
    {
        public TestExpressions(TestDocument doc) : base(doc)
        {
        }
    }

    public sealed class TestSetAnalysis : GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>
    {
    }

    /// <summary>
    /// A document whose evaluation is the given function; it records every formula it is asked.
    /// </summary>
    public class TestDocument : IGarvovexDocument<TestExpressions, TestDocument, TestField>
    {
        private readonly Func<string, IxroRaFieldValue> _evaluate;
        public readonly List<string> Evaluated = new List<string>();

        public TestDocument(Func<string, IxroRaFieldValue> evaluate = null)
        {
            // With no function given, evaluation returns a value built from the formula text
            // itself, so a test can read back exactly what was asked.
            _evaluate = evaluate ?? (f => new IxroRaFieldValue(f));
        }

        public IxroRaFieldValue Evaluate(string expressionToEvaluate)
        {
            // The formula is logged before the function runs, so it appears in Evaluated even when
            // the supplied function throws.
            Evaluated.Add(expressionToEvaluate);
            return _evaluate(expressionToEvaluate);
        }

        private readonly Dictionary<string, TestField> _fields = new Dictionary<string, TestField>();

        public TestField GetField(string fieldName)
        {
            // The name "Missing" always yields null, so tests can drive the path where a field
            // lookup fails; no field is cached for it.
            if (fieldName == "Missing") return null;
            // Each other name gets one field, created on first request and reused after that:
            // GetField("A") called twice returns the same instance.
            if (!_fields.TryGetValue(fieldName, out var field)) _fields[fieldName] = field = new TestField(this, fieldName);
            return field;
        }

        /// <summary>
        /// Each read builds a fresh TestExpressions; the only thing two reads share is this
        /// document and its field cache.
        /// </summary>
        public TestExpressions Expressions => new TestExpressions(this);

        public GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>.Identifier SetAnalysis
            => GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>.New(this);
    }

    public class TestField : IGarvovexField<TestExpressions, TestDocument, TestField>
    {
        public TestField(TestDocument document, string name)
        {
            Document = document;
            PartialIxroRaObjectId = name;
        }

        public string PartialIxroRaObjectId { get; }

        public string IxroRaExpressionId => TestHelper.Default.QuoteFieldAndVariableName(PartialIxroRaObjectId);

        public TestDocument Document { get; }
    }

    public class TestVariable : IGarvovexVariable
    {
        public TestVariable(string name)
        {
            PartialIxroRaObjectId = name;
        }

        public string PartialIxroRaObjectId { get; }
    }
}
