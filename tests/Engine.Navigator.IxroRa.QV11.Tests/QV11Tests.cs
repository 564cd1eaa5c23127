/*
 * Tests the QV11 navigator's document cache, layout XML serialization, column id comparison and
 * the helpers that write texts, names and numbers in the host's form. The first test saves a
 * CacheDoc into a temporary directory through a CacheGlobal and then reopens it through a second
 * CacheGlobal on that directory. It checks that the reopened document answers evaluated
 * expressions stored in its layout. The other tests only call static members and share no state.
 */
using System;
using System.IO;
using Engine.Navigator.IxroRa.QV11;
using Engine.Navigator.IxroRa.QV11.Cache;
using Engine.Navigator.IxroRa.QV11.Cache.Definitions;
using Garvovex.IxroRa11;
using Xunit;

namespace Engine.Navigator.IxroRa.QV11.Tests
{
    public class QV11Tests
    {
        [Fact]
        public void CachedDocumentIsSavedFoundAgainAndAnswersItsEvaluatedExpressions()
        {
            // A new directory for each run, so runs never see each other's cache files; the
            // finally block removes it.
            var dir = Path.Combine(Path.GetTempPath(), "qv11-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var global = new CacheGlobal(dir);
                var source = Path.Combine(dir, "Sales.qvw");
                var cached = new CacheDoc(global);
                // The expression and result pair stored here is what the reopened document must
                // answer later.
                cached.Cache.JaldaRexReserved = new DocLayoutJaldaRexReserved
                {
                    EvaluatedExpressions = new[] { new DocLayoutJaldaRexReservedEvaluatedExpression { Expression = "=Sum(Amount)", Result = "42" } }
                };
                // SetCacheFile records an entry for the source path with a timestamp, and its
                // result tells SaveTo where to write.
                cached.SaveTo(global.SetCacheFile(source, DateTime.Now));

                // A second CacheGlobal instance, not the one that saved, so the entry has to be
                // found again through the directory.
                Doc reopened = new CacheDoc(new CacheGlobal(dir), source);

                // Evaluate and EvaluateEx both answer from the stored pair; EvaluateEx gives an
                // object whose Text holds the result.
                Assert.Equal("42", reopened.Evaluate("=Sum(Amount)"));
                Assert.Equal("42", reopened.EvaluateEx("=Sum(Amount)").Text);
                // Only stored expressions are answered: others, or another case, come back as written.
                Assert.Equal("=sum(Amount)", reopened.Evaluate("=sum(Amount)"));
                // Not stored, yet expected to give the machine name, leading space after "="
                // included.
                Assert.Equal(Environment.MachineName, reopened.Evaluate("= ComputerName()"));
                // A document with no cache entry has no cache file to open.
                Assert.Throws<ArgumentNullException>(() => new CacheDoc(global, Path.Combine(dir, "Other.qvw")));
            }
            finally
            {
                // Recursive delete, since the directory still holds the saved cache files.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SavingALayoutWithCharactersIllegalInXmlKeepsThemInTheLayoutAndInTheFile()
        {
            // The result holds U+0001, which XML 1.0 does not allow in text, so the round trip has
            // to carry it some other way.
            var layout = new DocLayout
            {
                JaldaRexReserved = new DocLayoutJaldaRexReserved
                {
                    EvaluatedExpressions = new[] { new DocLayoutJaldaRexReservedEvaluatedExpression { Expression = "=Chr(1)", Result = "a\u0001b" } }
                }
            };
            var stream = new MemoryStream();

            BaseElement.Serialize(layout, stream);

            // Serializing must leave the in-memory layout as it was, so any escaping does not
            // happen in place.
            Assert.Equal("a\u0001b", layout.JaldaRexReserved.EvaluatedExpressions[0].Result);
            // ToArray copies the whole buffer into a new stream positioned at 0, since the written
            // stream's position is at its end.
            Assert.Equal("a\u0001b", BaseElement.Deserialize(null, new MemoryStream(stream.ToArray())).JaldaRexReserved.EvaluatedExpressions[0].Result);
        }

        [Fact]
        public void ColumnIdsMatchWithOrWithoutPrefixAndDocumentLocation()
        {
            // The comparer treats an "O\" prefix and a "Document\" location as optional, but a
            // "User\" location as a different id.
            var comparer = IxroRaSheetObject.ColumnIdEqualityComparer.Default;

            Assert.True(comparer.Equals(@"O\Document\CH01", "CH01"));
            Assert.True(comparer.Equals(@"Document\CH01", @"O\CH01"));
            // Equal ids must hash alike, otherwise dictionary lookups with this comparer would
            // miss.
            Assert.Equal(comparer.GetHashCode("CH01"), comparer.GetHashCode(@"O\Document\CH01"));
            Assert.False(comparer.Equals(@"O\User\CH01", "CH01"));
            Assert.False(comparer.Equals(null, "CH01"));
            Assert.True(comparer.Equals(null, null));
        }

        [Fact]
        public void TextsNamesAndNumbersAreWrittenAndReadInTheHostsForm()
        {
            // Each quote and ampersand becomes a chr() term joined with &, so "a'b" is 'a',
            // chr(39) and 'b'.
            Assert.Equal("'a'&chr(39)&'b'", "a'b".ToIxroRaString());
            Assert.Equal("'a'&chr(38)&'b'", "a&b".ToIxroRaString());
            // A lone quote gives just chr(39), without empty literals around it.
            Assert.Equal("chr(39)", "'".ToIxroRaString());
            // With true, "$" and "(" go into two joined literals so "$(" never stands inside one
            // literal; false keeps it whole.
            Assert.Equal("'Sum($'&'(vX))'", IxroRaHelper.QuoteExpression("Sum($(vX))", true));
            Assert.Equal("'Sum($(vX))'", IxroRaHelper.QuoteExpression("Sum($(vX))", false));
            // The name goes in brackets and a closing bracket inside it is doubled.
            Assert.Equal("[Sales]]2]", IxroRaHelper.QuoteFieldAndVariableName("Sales]2"));
            // Worked value: 1.5*2^(3) is 1.5 × 8 = 12; the surrounding spaces are ignored.
            Assert.Equal(12d, " 1.5*2^(3) ".ToDoubleFromIxroRaDoubleBase2Format());
            Assert.Throws<ArgumentNullException>(() => ((string)null).ToDoubleFromIxroRaDoubleBase2Format());
        }
    }
}
