/*
 * Tokenizes expression text, groups the tokens into a tree of parts (plain runs, quoted strings,
 * bracketed names, comments, dollar expansions), edits that tree in place, and builds
 * expression-language text: quoted literals and names, exact encodings of doubles, wrapped dollar
 * expansions. Expression owns one StringBuilder and an ordered token list; each token is a
 * character range into it, and every text edit goes through ReplaceRange so later tokens shift
 * with it. Parts hold their own token lists plus parent and previous-sibling links, so a part edit
 * must also prune or rebuild its ancestors' lists. ExpressionToRelevantEvaluations and
 * ExpressionToHeader call ExpressionToTokens, then ExpressionToParts, then edit parts, then read
 * PartContent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Each derived helper passes itself as TSolriRexHelper; the new() constraint lets Default
    /// create that derived type, so Default callers get its overrides.
    /// </summary>
    public abstract class GarvovexHelper<TSolriRexHelper> where TSolriRexHelper : GarvovexHelper<TSolriRexHelper>, new()
    {
        #region Expression

        /// <summary>
        /// After every public operation _tokens[i].Index equals i and the token ranges follow each
        /// other in text order; AddToken callers, InsertToken, IdentifyTokens and RemoveTokens each
        /// renumber to keep that.
        /// </summary>
        public class Expression
        {
            #region PartType enum

            /// <summary>
            /// Node kinds built by ExpressionToParts and TrySkipQuote: QuoteCommentStart and
            /// QuoteCommentEnd hold delimiters, and UnrelevantTokenPart fills token gaps between
            /// recognized constructs.
            /// </summary>
            public enum PartType
            {
                Expression,
                Whitespace,
                Crlf,
                Comment,
                DollarExpansion,
                QuoteString,
                DoubleQuoteString,
                SquareBracketString,
                QuoteCommentStart,
                QuoteCommentEnd,
                UnrelevantTokenPart
            }

            #endregion

            #region TokenType enum

            /// <summary>
            /// Each value but Generic is a character code, so IdentifyTokens types a special
            /// character by a cast and CompleteQuoting casts a closing type back to the character
            /// it inserts. Digit covers a run of digits, Whitespace a run of non-newline
            /// whitespace, CrLf "\n", "\r" or "\r\n".
            /// </summary>
            public enum TokenType
            {
                Generic = -1,
                Whitespace = ' ',
                CrLf = '\r',
                Quote = '\'',
                DoubleQuote = '"',
                Slash = '/',
                Asterisk = '*',
                OpeningBracket = '(',
                ClosingBracket = ')',
                OpeningSquareBracket = '[',
                ClosingSquareBracket = ']',
                Dollar = '$',
                Digit = '0',
                Hash = '#'
            }

            #endregion

            #region Token

            /// <summary>
            /// A character range [StartIndex, StartIndex + Length) of the owning Expression's text;
            /// TokenContent reads the current text, so it reflects later edits.
            /// </summary>
            public abstract class Token
            {
                public readonly TokenType Type;
                public readonly Expression Expression;
                /// <summary>
                /// Protected so RuntimeToken.MoveContent can resize the token when an edit ends at
                /// its end.
                /// </summary>
                protected int _length;

                protected Token(TokenType type, Expression expression, int startIndex, int length)
                {
                    Type = type;
                    Expression = expression;
                    StartIndex = startIndex;
                    _length = length;
                }

                public abstract int Index { get; }
                public string TokenContent { get { return Expression.Substring(StartIndex, _length); } }
                public int StartIndex { get; protected set; }
                public int Length { get { return _length; } }

                public override string ToString()
                {
                    return $"Index: {Index}, StartIndex: {StartIndex}, Type: {Type}, TokenContent: {JsonConvert.SerializeObject(TokenContent)}";
                }

                /// <summary>
                /// The edit covers exactly this token, so ReplaceRange resizes it and shifts every
                /// later token; null counts as empty and leaves a zero-length token in place rather
                /// than removing it.
                /// </summary>
                public void ReplaceContent(string newContent)
                {
                    Expression.ReplaceRange(StartIndex, _length, newContent ?? "");
                }
            }

            #endregion

            #region RuntimeToken

            private class RuntimeToken : Token
            {
                private int _index;
                public override int Index { get { return _index; } }

                public RuntimeToken(TokenType type, Expression expression, int startIndex, int length)
                    : base(type, expression, startIndex, length)
                {
                }

                /// <summary>
                /// Adjusts this token after characters [startIndex, startIndex + length) were
                /// replaced by newLength characters. Example: a token at 10 with length 2 and an
                /// edit (5, 3, 1) ends after the edit, so it moves to 8; a token ending exactly
                /// where the edit ends keeps its start and takes the length change instead.
                /// </summary>
                public void MoveContent(int startIndex, int length, int newLength)
                {
                    int contentUpperIndex = StartIndex + _length;
                    if (startIndex > contentUpperIndex)
                        return;
                    // An edit starting at the end of a non-empty token belongs to the next token;
                    // a zero-length token there goes on and can absorb the edit, which is how
                    // CompleteQuoting fills its new token.
                    if (startIndex == contentUpperIndex && _length > 0)
                        return;
                    int operationUpperIndex = startIndex + length;
                    // The edited range would run past this token's end into a later token.
                    if (contentUpperIndex < operationUpperIndex)
                        throw new InvalidOperationException("Expression modification across tokens");
                    int lengthDiff = newLength - length;
                    if (contentUpperIndex > operationUpperIndex)
                        StartIndex += lengthDiff;
                    else
                        _length += lengthDiff;
                }

                public void SetIndex(int index)
                {
                    _index = index;
                }
            }

            #endregion

            #region Part

            /// <summary>
            /// A node of the parse tree. Its token list is a copy taken at construction and updated
            /// only by the edit methods, not a live view of the expression.
            /// </summary>
            public class Part
            {
                private Part _parent;
                private Part _previous;
                private readonly List<Token> _tokens = new List<Token>();
                private readonly List<Part> _subParts = new List<Part>();
                public readonly PartType Type;
                public readonly Expression Expression;
                public readonly IReadOnlyList<Token> Tokens;
                public readonly IReadOnlyList<Part> SubParts;

                public Part(PartType type, Expression expression, int startIndex, int length, IEnumerable<Part> subParts)
                {
                    Type = type;
                    Expression = expression;
                    Tokens = _tokens.AsReadOnly();
                    SubParts = _subParts.AsReadOnly();
                    // startIndex and length count tokens, not characters.
                    _tokens.AddRange(expression.Tokens.Skip(startIndex).Take(length));
                    SetSubParts(subParts);
                }

                /// <summary>
                /// Links each child to this part and to the child before it, which an emptied child
                /// needs to work out its StartIndex.
                /// </summary>
                private void SetSubParts(IEnumerable<Part> subParts)
                {
                    _subParts.Clear();
                    if (subParts == null)
                        return;
                    _subParts.AddRange(subParts);
                    Part previous = null;
                    foreach (var part in _subParts)
                    {
                        part._parent = this;
                        part._previous = previous;
                        previous = part;
                    }
                }

                /// <summary>
                /// Rebuilds this part's tokens as the concatenation of its children's; called on
                /// each ancestor after a child gained or replaced tokens.
                /// </summary>
                private void RecalculateTokensFromSubParts()
                {
                    var newTokens = _subParts.SelectMany(sp => sp.Tokens);
                    _tokens.Clear();
                    _tokens.AddRange(newTokens);
                }

                /// <summary>
                /// Spans from the first token's start to the last token's end, so text between them
                /// is included; no tokens gives the empty string.
                /// </summary>
                public string PartContent
                {
                    get
                    {
                        if (!(_tokens.Count > 0))
                            return string.Empty;
                        Token first = _tokens.First();
                        Token last = _tokens.Last();
                        int start = first.StartIndex;
                        int length = last.StartIndex + last.Length - start;
                        return Expression.Substring(start, length);
                    }
                }

                /// <summary>
                /// A token index. An emptied part takes the index after its previous sibling, or
                /// its parent's start for a first child, or 0 at the root, which lets
                /// ReplaceContent insert where a cleared part sat.
                /// </summary>
                public int StartIndex
                {
                    get
                    {
                        return _tokens.Count > 0
                            ? _tokens[0].Index
                            : _previous != null ? _previous.NextIndex : _parent != null ? _parent.StartIndex : 0;
                    }
                }

                /// <summary>
                /// Assumes the part's tokens are consecutive; a part at token 4 with 3 tokens gives
                /// 7.
                /// </summary>
                public int NextIndex
                {
                    get { return StartIndex + _tokens.Count; }
                }

                public override string ToString()
                {
                    if (_subParts.Count > 0)
                        return
                            $"StartIndex: {StartIndex}, Type: {Type}, PartContent: {JsonConvert.SerializeObject(PartContent)}, SubParts: [ {string.Join(", ", _subParts.Select(sp => $"{{{sp}}}"))} ]";
                    else
                        return $"StartIndex: {StartIndex}, Type: {Type}, PartContent: {JsonConvert.SerializeObject(PartContent)}";
                }

                /// <summary>
                /// Removes this part's tokens and their text from the expression, then drops them
                /// from every ancestor's list so none keeps tokens that are gone. The part stays in
                /// its parent's SubParts, empty and childless.
                /// </summary>
                public void ClearContent()
                {
                    if (!(_tokens.Count > 0))
                        return;
                    Expression.RemoveTokens(_tokens);
                    if (_parent != null)
                    {
                        var tokenSet = _tokens.ToHashSet();
                        for (var parent = _parent; parent != null; parent = parent._parent)
                        {
                            parent._tokens.RemoveAll(tokenSet.Contains);
                        }
                    }

                    _tokens.Clear();
                    _subParts.Clear();
                }

                /// <summary>
                /// Closes an open-ended quote or bracket string by appending the closing character
                /// for its type; other part types are left alone.
                /// </summary>
                public void CompleteQuoting()
                {
                    TokenType requiredClosingQuoteTokenType;
                    switch (Type)
                    {
                        case PartType.QuoteString:
                            requiredClosingQuoteTokenType = TokenType.Quote;
                            break;
                        case PartType.DoubleQuoteString:
                            requiredClosingQuoteTokenType = TokenType.DoubleQuote;
                            break;
                        case PartType.SquareBracketString:
                            requiredClosingQuoteTokenType = TokenType.ClosingSquareBracket;
                            break;
                        default:
                            return;
                    }

                    var lastSubPart = _subParts.LastOrDefault();
                    // A string closed by TrySkipQuote ends with a QuoteCommentEnd child, so only
                    // open-ended strings get a closing character.
                    if (lastSubPart == null || lastSubPart.Type == PartType.QuoteCommentEnd)
                        return;
                    var lastToken = _tokens.Last();
                    // Starts as a zero-length token after the last token, because InsertToken only
                    // accepts zero-length tokens.
                    var newToken = new RuntimeToken(requiredClosingQuoteTokenType, Expression,
                        lastToken.StartIndex + lastToken.Length, 0);
                    Expression.InsertToken(lastToken.Index + 1, newToken);
                    // The token must already be in the list: inserting the character at its start
                    // makes it take the character as its length (see MoveContent), while later
                    // tokens shift by one.
                    Expression.ReplaceRange(newToken.StartIndex, 0, ((char) requiredClosingQuoteTokenType).ToString());
                    _tokens.Add(newToken);
                    var quoteClosureSubPart = new Part(PartType.QuoteCommentEnd, Expression, newToken.Index, 1, null);
                    _subParts.Add(quoteClosureSubPart);
                    if (_parent == null)
                        return;
                    // Ancestors copy their children's tokens, so each is rebuilt to include the
                    // new token.
                    for (var parent = _parent; parent != null; parent = parent._parent)
                    {
                        parent.RecalculateTokensFromSubParts();
                    }
                }

                /// <summary>
                /// Blanks the text of a leading and a trailing whitespace token of an Expression
                /// part; the tokens remain with zero length.
                /// </summary>
                public void Trim()
                {
                    if (!(Type == PartType.Expression))
                        return;
                    var first = _tokens.FirstOrDefault();
                    if (first == null)
                        return;
                    if (first.Type == TokenType.Whitespace)
                        first.ReplaceContent(null);
                    var last = _tokens.Last();
                    if (first != last && last.Type == TokenType.Whitespace)
                        last.ReplaceContent(null);
                }

                /// <summary>
                /// Replaces this part's text and children with newContent parsed from scratch;
                /// empty newContent does nothing, so the old content stays.
                /// </summary>
                public void ReplaceContent(string newContent)
                {
                    if (newContent.Length == 0)
                        return;
                    // Read before ClearContent, since afterwards StartIndex comes from siblings
                    // instead of tokens.
                    int intialTokenIndex = StartIndex;
                    ClearContent();
                    var newTokens = Expression.InsertTokensFromText(intialTokenIndex, newContent);
                    // Parses the new tokens into a throwaway part; only its children are kept, and
                    // SetSubParts makes this part their parent.
                    var newPart = ExpressionToParts(Expression, newTokens.First().Index, newTokens.Last().Index);
                    _tokens.AddRange(newTokens);
                    SetSubParts(newPart.SubParts);
                    for (var parent = _parent; parent != null; parent = parent._parent)
                    {
                        parent.RecalculateTokensFromSubParts();
                    }
                }
            }

            #endregion

            /// <summary>
            /// Every token's StartIndex and Length are offsets into this text.
            /// </summary>
            private readonly StringBuilder _content;
            private readonly List<RuntimeToken> _tokens = new List<RuntimeToken>();
            public readonly IReadOnlyList<Token> Tokens;

            public Expression(string content)
            {
                _content = new StringBuilder(content);
                Tokens = _tokens.AsReadOnly();
            }

            public static Expression ExpressionToTokens(string expression)
            {
                Expression result = new Expression(expression ?? string.Empty);
                if (string.IsNullOrEmpty(expression))
                    return result;
                result.IdentifyTokens(0, expression.Length);
                return result;
            }

            /// <summary>
            /// Tokenizes characters [contentStartIndex, contentStartIndex + contentLength) and
            /// inserts the tokens. The span must sit exactly between existing tokens: at 0 or at
            /// some token's end, and ending where the next token begins; otherwise it throws. The
            /// tokens are returned lazily from the list, so callers copy them before changing it.
            /// </summary>
            private IEnumerable<RuntimeToken> IdentifyTokens(int contentStartIndex, int contentLength)
            {
                var prevToken = contentStartIndex == 0
                    ? null
                    : _tokens.FindLast(t => t.StartIndex + t.Length == contentStartIndex);
                if ((prevToken == null) && (contentStartIndex != 0))
                    throw new InvalidOperationException("Token identification across tokens is not supported");
                var newTokenIndex = prevToken == null ? 0 : prevToken.Index + 1;
                var postToken = newTokenIndex == _tokens.Count ? null : _tokens[newTokenIndex];
                if ((postToken != null) && (postToken.StartIndex != contentStartIndex + contentLength))
                    throw new InvalidOperationException("Token identification across tokens is not supported");
                var insertIndex = newTokenIndex;
                // Start of the pending run of ordinary characters, flushed as one Generic token
                // before each special token.
                int genericStart = contentStartIndex;
                int contentEnd = contentStartIndex + contentLength;
                for (int i = contentStartIndex; i < contentEnd; i++)
                {
                    int wh = i;
                    // Whitespace other than "\n" and "\r" forms one Whitespace token; newlines are
                    // left for the CrLf cases.
                    while ((wh < contentEnd) && char.IsWhiteSpace(_content[wh]) && (_content[wh] != '\n') && (_content[wh] != '\r'))
                    {
                        wh++;
                    }

                    if (wh > i)
                    {
                        if (genericStart < i)
                            AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, i - genericStart));
                        AddToken(ref insertIndex,new RuntimeToken(TokenType.Whitespace, this, i, wh - i));
                        i = wh;
                        genericStart = i;
                        // Stops once the run reached the end so the checks below never read past
                        // the span.
                        if (wh >= contentEnd)
                            break;
                    }

                    // Example: "12ab" gives Digit "12" then Generic "ab".
                    int dg = i;
                    while ((dg < contentEnd) && char.IsDigit(_content[dg]))
                    {
                        dg++;
                    }

                    if (dg > i)
                    {
                        if (genericStart < i)
                            AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, i - genericStart));
                        AddToken(ref insertIndex,new RuntimeToken(TokenType.Digit, this, i, dg - i));
                        i = dg;
                        genericStart = i;
                        if (dg >= contentEnd)
                            break;
                    }

                    char x = _content[i];
                    switch (x)
                    {
                        case '\'':
                        case '"':
                        case '$':
                        case '(':
                        case ')':
                        case '#':
                        case '/':
                        case '*':
                        case '[':
                        case ']':
                            if (genericStart < i)
                                AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, i - genericStart));
                            // Each of these characters becomes its own one-character token typed
                            // by casting the character.
                            AddToken(ref insertIndex,new RuntimeToken((TokenType) x, this, i, 1));
                            genericStart = i + 1;
                            continue;

                        case '\n':
                            if (genericStart < i)
                                AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, i - genericStart));
                            AddToken(ref insertIndex,new RuntimeToken(TokenType.CrLf, this, i, 1));
                            genericStart = i + 1;
                            continue;

                        // "\r\n" becomes one CrLf token of length 2, with i stepped over the "\n";
                        // a lone "\r" gives length 1.
                        case '\r':
                            if (genericStart < i)
                                AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, i - genericStart));
                            if ((i < contentEnd - 1) && (_content[i + 1] == '\n'))
                            {
                                AddToken(ref insertIndex,new RuntimeToken(TokenType.CrLf, this, i, 2));
                                i++;
                                genericStart = i + 1;
                            }
                            else
                            {
                                AddToken(ref insertIndex,new RuntimeToken(TokenType.CrLf, this, i, 1));
                                genericStart = i + 1;
                            }

                            continue;
                    }
                }

                if (genericStart < contentEnd)
                    AddToken(ref insertIndex,new RuntimeToken(TokenType.Generic, this, genericStart, contentEnd - genericStart));

                // AddToken numbered the new tokens; those after them moved down the list and are
                // renumbered here.
                for (int j = insertIndex; j < _tokens.Count; j++)
                    _tokens[j].SetIndex(j);

                return _tokens.Skip(newTokenIndex).Take(insertIndex - newTokenIndex);
            }

            public string Content
            {
                get { return _content.ToString(); }
            }

            /// <summary>
            /// Inserts at index, numbers the token and advances index so repeated calls keep order;
            /// later tokens are not renumbered, so the caller must do that.
            /// </summary>
            public void AddToken(ref int index, Token token)
            {
                RuntimeToken rToken = (RuntimeToken)token;
                _tokens.Insert(index, rToken);
                rToken.SetIndex(index);
                index++;
            }

            /// <summary>
            /// Appends part, first adding an UnrelevantTokenPart for tokens between the last part's
            /// end (or startIndex) and part's start, and returns the last covered token index so
            /// the caller's loop resumes after it. A null part fills the gap through endIndex.
            /// Example: empty parts, startIndex 0, part at token 3 with 2 tokens: gap part for 0 to
            /// 2, then part, returns 4.
            /// </summary>
            public static int AddPartAndReturnLastIndex(Expression expression, int startIndex, int endIndex, List<Part> parts, Part part)
            {
                int partStartIndex = part != null ? part.StartIndex : endIndex + 1;
                var lastPart = parts.LastOrDefault();
                int partExistingEnd = lastPart == null ? startIndex : lastPart.NextIndex;
                if (partExistingEnd < partStartIndex)
                {
                    lastPart = new Part(PartType.UnrelevantTokenPart, expression, partExistingEnd,
                        partStartIndex - partExistingEnd, null);
                    parts.Add(lastPart);
                }

                if(part==null)
                    return lastPart != null ? lastPart.NextIndex - 1 : endIndex;
                else
                {
                    parts.Add(part);
                    return part.NextIndex - 1;
                }

            }

            /// <summary>
            /// True when tokens from startIndex match tokenTypes in order and fit at or before
            /// endIndex. Example: startIndex 4, endIndex 5, two types: 5 + 1 &lt; 4 + 2 is false,
            /// so tokens 4 and 5 are compared.
            /// </summary>
            public static bool TokensEquals(Expression expression, int startIndex, int endIndex, TokenType[] tokenTypes)
            {
                if (endIndex + 1 < startIndex + tokenTypes.Length)
                    return false;
                for (int i = startIndex, j = 0; j < tokenTypes.Length; i++, j++)
                    if (expression.Tokens[i].Type != tokenTypes[j])
                        return false;
                return true;
            }

            /// <summary>
            /// Parses a delimited region starting at token startIndex, or returns null when the
            /// opening sequence is absent. Children: QuoteCommentStart, DollarExpansion parts when
            /// enabled, gap parts, and QuoteCommentEnd when closed. An escape followed by the
            /// closing sequence, or a doubled escape, counts as text; for single-quoted strings
            /// both are one quote, so 'it''s' stays one string.
            /// </summary>
            public static Part TrySkipQuote(Expression expression, int startIndex, int endIndex, PartType quoteType, TokenType[] openingQuote, TokenType[] closingQuote, TokenType[] escape, bool allowOpenEnd, bool dollarExpansionsEnabled)
            {
                if (expression == null) throw new ArgumentNullException("tokens");
                if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
                if (endIndex < startIndex - 1 || endIndex + 1 > expression.Tokens.Count)
                    throw new ArgumentOutOfRangeException("endIndex");
                if ((openingQuote == null) || (openingQuote.Length == 0))
                    throw new ArgumentException("Value cannot be null or empty.", "openingQuote");
                if ((closingQuote == null) || (closingQuote.Length == 0))
                    throw new ArgumentException("Value cannot be null or empty.", "closingQuote");
                int length = endIndex + 1;
                if (!TokensEquals(expression, startIndex, endIndex, openingQuote))
                    return null;
                List<Part> parts = new List<Part>();
                // An escape containing a Whitespace token counts as no escape.
                bool hasEscape = (escape != null) && (escape.Length > 0) && escape.All(tt => tt != TokenType.Whitespace);
                TokenType[] escapedClosingQuote;
                TokenType[] escapedEscape;
                TokenType? escapeFirst;
                int escapedClosingQuoteLength, escapedEscapeLength;
                if (hasEscape)
                {
                    escapedClosingQuote = escape.Concat(closingQuote).ToArray();
                    escapedEscape = escape.Concat(escape).ToArray();
                    escapeFirst = escape[0];
                    escapedClosingQuoteLength = escapedClosingQuote.Length;
                    escapedEscapeLength = escapedEscape.Length;
                }
                else
                {
                    escapedClosingQuote = null;
                    escapedEscape = null;
                    escapeFirst = null;
                    escapedClosingQuoteLength = -1;
                    escapedEscapeLength = -1;
                }
                TokenType closingQuoteFirst = closingQuote[0];
                Part quoteStart = new Part(PartType.QuoteCommentStart, expression, startIndex, openingQuote.Length, null);
                int lastPartEnd = AddPartAndReturnLastIndex(expression, startIndex, endIndex, parts, quoteStart) + 1;
                int i = lastPartEnd;
                for (; i < length; i++)
                {
                    var tokenType = expression.Tokens[i].Type;
                    // A nested "$(...)" becomes a child and i jumps to its last token, so quote
                    // tokens inside it cannot end the string.
                    if (dollarExpansionsEnabled && tokenType == TokenType.Dollar)
                    {
                        var dollarExpansionPart = TrySkipDollarExpansion(expression, i, endIndex);
                        if (dollarExpansionPart != null)
                        {
                            i = AddPartAndReturnLastIndex(expression, startIndex, endIndex, parts, dollarExpansionPart);
                            continue;
                        }
                    }
                    // With no escape, escapeFirst is null and never equals a token type.
                    if ((tokenType != escapeFirst) && (tokenType != closingQuoteFirst)) continue;
                    if (hasEscape)
                    {
                        if (TokensEquals(expression, i, endIndex, escapedClosingQuote))
                        {
                            // Moves to the pair's last token; the loop's i++ then moves one further, so the
                            // next token checked is the one after the escaped sequence.
                            i += escapedClosingQuoteLength - 1;
                            continue;
                        }
                        if (TokensEquals(expression, i, endIndex, escapedEscape))
                        {
                            i += escapedEscapeLength - 1;
                            continue;
                        }
                    }
                    // With an escape, a candidate token that matches neither escaped pair nor the
                    // closing sequence throws; without one it is just text.
                    if (!TokensEquals(expression, i, endIndex, closingQuote))
                    {
                        if (hasEscape) throw new NotSupportedException("Encountered partial escaped sequence or closing quote.");
                        continue;
                    }
                    Part quoteEnd = new Part(PartType.QuoteCommentEnd, expression, i, closingQuote.Length, null);
                    AddPartAndReturnLastIndex(expression, startIndex, endIndex, parts, quoteEnd);
                    return new Part(quoteType, expression, startIndex, i + closingQuote.Length - startIndex, parts);
                }
                // Unclosed region: null unless open ends are allowed, which ExpressionToParts
                // always allows.
                if (!allowOpenEnd)
                    return null;
                // No QuoteCommentEnd is added here, which CompleteQuoting later relies on.
                AddPartAndReturnLastIndex(expression, startIndex, endIndex, parts, null);
                return new Part(quoteType, expression, startIndex, length - startIndex, parts);
            }

            /// <summary>
            /// Recognizes "$(" ... ")" with nested brackets balanced, returning a DollarExpansion
            /// with three children: the "$(" tokens, the inner range parsed by ExpressionToParts,
            /// and ")". Returns null with fewer than three tokens, when the first two are not
            /// Dollar and OpeningBracket, when Digit or Hash then Digit follows "$(", or when no
            /// matching ")" comes before endIndex.
            /// </summary>
            public static Part TrySkipDollarExpansion(Expression expression, int startIndex, int endIndex)
            {
                if (expression == null) throw new ArgumentNullException("expression");
                if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
                if (endIndex < startIndex - 1 || endIndex + 1 > expression.Tokens.Count)
                    throw new ArgumentOutOfRangeException("endIndex");
                if (endIndex - startIndex + 1 < 3)
                    return null;
                if ((expression.Tokens[startIndex].Type != TokenType.Dollar) ||
                    (expression.Tokens[startIndex + 1].Type != TokenType.OpeningBracket))
                    return null;
                if ((expression.Tokens[startIndex + 2].Type == TokenType.Digit) ||
                    ((endIndex - startIndex + 1 >= 4) && (expression.Tokens[startIndex + 2].Type == TokenType.Hash) &&
                     (expression.Tokens[startIndex + 3].Type == TokenType.Digit)))
                    return null;
                int balance = 1;
                for (int i = startIndex + 2; i <= endIndex; i++)
                {
                    switch (expression.Tokens[i].Type)
                    {
                        case TokenType.OpeningBracket:
                            balance++;
                            break;
                        case TokenType.ClosingBracket:
                            balance--;
                            if (balance > 0)
                            {
                                break;
                            }
                            // Example: tokens $ ( "=a" ) at 0 to 3 give inner range 2 to 2; "$()"
                            // gives an empty range and an Expression part with no tokens.
                            Part expressionPart = ExpressionToParts(expression, startIndex + 2, i - 1);
                            return new Part(PartType.DollarExpansion, expression, startIndex, i - startIndex + 1,
                                new[]
                                {
                                    new Part(PartType.UnrelevantTokenPart, expression, startIndex, 2, null),
                                    expressionPart,
                                    new Part(PartType.UnrelevantTokenPart, expression, i, 1, null)
                                });
                    }
                }
                return null;
            }

            public static Part ExpressionToParts(Expression expression, int startIndex, int lastIndex)
            {
                if (expression == null) throw new ArgumentNullException("expression");
                if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
                if (lastIndex < startIndex - 1 || lastIndex + 1 > expression.Tokens.Count)
                    throw new ArgumentOutOfRangeException("lastIndex");
                if (lastIndex < startIndex)
                    return new Part(PartType.Expression, expression, startIndex, 0, null);
                var result = new List<Part>();
                int i = startIndex;
                int length = lastIndex + 1;
                for (; i < length; i++)
                {
                    TokenType tokenType = expression.Tokens[i].Type;
                    switch (tokenType)
                    {
                        case TokenType.Dollar:
                            Part dollarExpansionPart = TrySkipDollarExpansion(expression, i, lastIndex);
                            if (dollarExpansionPart != null)
                                i = AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, dollarExpansionPart);
                            break;
                        case TokenType.Quote:
                            Part quoteString = TrySkipQuote(expression, i, lastIndex, PartType.QuoteString, new[] {TokenType.Quote}, new[] {TokenType.Quote}, new[] {TokenType.Quote}, true, true);
                            if (quoteString != null)
                                i = AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, quoteString);
                            break;
                        case TokenType.DoubleQuote:
                            Part doubleQuoteString = TrySkipQuote(expression, i, lastIndex, PartType.DoubleQuoteString, new[] { TokenType.DoubleQuote }, new[] { TokenType.DoubleQuote }, new[] { TokenType.DoubleQuote }, true, true);
                            if (doubleQuoteString != null)
                                i = AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, doubleQuoteString);
                            break;
                        case TokenType.OpeningSquareBracket:
                            Part squareBracketString = TrySkipQuote(expression, i, lastIndex, PartType.SquareBracketString, new[] { TokenType.OpeningSquareBracket }, new[] { TokenType.ClosingSquareBracket }, new[] { TokenType.ClosingSquareBracket }, true, true);
                            if (squareBracketString != null)
                                i = AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, squareBracketString);
                            break;
                        case TokenType.Slash:
                            // A line comment ends with, and includes, its CrLf token; comments do
                            // not look for dollar expansions.
                            Part lineComment = TrySkipQuote(expression, i, lastIndex, PartType.Comment, new[] { TokenType.Slash, TokenType.Slash }, new TokenType[] {TokenType.CrLf}, null, true, false);
                            Part blockComment = TrySkipQuote(expression, i, lastIndex, PartType.Comment, new[] { TokenType.Slash, TokenType.Asterisk }, new[] { TokenType.Asterisk, TokenType.Slash }, null, true, false);
                            // Their second tokens differ, so at most one form matches.
                            var comment = lineComment ?? blockComment;
                            if (comment != null)
                                i = AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, comment);
                            break;
                    }
                }
                AddPartAndReturnLastIndex(expression, startIndex, lastIndex, result, null);
                return new Part(PartType.Expression, expression, startIndex, length - startIndex, result);
            }

            /// <summary>
            /// Replaces characters [startIndex, startIndex + length) with newContent and lets every
            /// token shift or resize through MoveContent. If the insert or a token update throws,
            /// the old text is put back before Rethrow is called.
            /// </summary>
            public void ReplaceRange(int startIndex, int length, string newContent)
            {
                if (length == 0 && newContent.Length == 0) return;
                int newContLength = newContent.Length;
                string old = _content.ToString(startIndex, length);
                _content.Remove(startIndex, length);
                try
                {
                    _content.Insert(startIndex, newContent);
                }
                catch (Exception ex)
                {
                    _content.Insert(startIndex, old);
                    ex.Rethrow();
                }
                try
                {
                    foreach (RuntimeToken token in _tokens)
                        token.MoveContent(startIndex, length, newContLength);
                }
                catch (Exception ex)
                {
                    _content.Remove(startIndex, newContent.Length);
                    _content.Insert(startIndex, old);
                    ex.Rethrow();
                }
            }

            public override string ToString()
            {
                return _content.ToString();
            }

            public string Substring(int startIndex, int length)
            {
                return _content.ToString(startIndex, length);
            }

            /// <summary>
            /// Removes the given tokens, renumbers the rest and deletes their text. Each must be in
            /// the expression, and since Intersect yields each token once in the argument's order,
            /// duplicates also fail the check.
            /// </summary>
            public void RemoveTokens(IEnumerable<Token> tokenToRemove)
            {
                Token[] removables=tokenToRemove.ToArray();
                if (!removables.Intersect(_tokens).SequenceEqual(removables))
                    throw new InvalidOperationException("Tokens to remove must exist in expression");
                if(removables.Length==0)
                    return;
                var tokens=removables.ToHashSet();
                int min = int.MaxValue, max = int.MinValue;
                for (int i = 0; i < _tokens.Count;)
                {
                    var token = _tokens[i];
                    if (!tokens.Contains(token))
                    {
                        // Kept tokens get their new positions as the loop runs, so no separate
                        // renumbering pass is needed.
                        token.SetIndex(i);
                        i++;
                        continue;
                    }
                    _tokens.RemoveAt(i);
                    min = Math.Min(min, token.StartIndex);
                    max = Math.Max(max, token.StartIndex + token.Length);
                }
                // Deletes from the smallest start to the largest end in one edit; the removed
                // tokens are already out of the list, so MoveContent skips them.
                ReplaceRange(min, max - min, "");
            }

            /// <summary>
            /// Only zero-length tokens, so no text offset changes; tokens from index on are
            /// renumbered.
            /// </summary>
            public void InsertToken(int index, Token newToken)
            {
                if (newToken.Length > 0) throw new InvalidOperationException("Insertion of non zero-length tokens is avoided");
                RuntimeToken rToken = (RuntimeToken) newToken;
                rToken.SetIndex(index);
                _tokens.Insert(index,rToken);
                index++;
                for (; index < _tokens.Count; index++) _tokens[index].SetIndex(index);
            }

            /// <summary>
            /// startIndex is a token position: the text goes right after token startIndex - 1, or
            /// at offset 0, and is tokenized as a new span.
            /// </summary>
            private RuntimeToken[] InsertTokensFromText(int startIndex, string newContent)
            {
                if (newContent.Length == 0)
                    return Array.Empty<RuntimeToken>();
                var startToken = startIndex == 0 ? null : _tokens[startIndex - 1];
                int insertionStart = startToken == null ? 0 : startToken.StartIndex+startToken.Length;
                _content.Insert(insertionStart, newContent);
                for (int i = startIndex; i < _tokens.Count; i++)
                {
                    var token = _tokens[i];
                    // A zero-length edit at insertionStart shifts each later token by the inserted
                    // length, leaving the span between the previous token's end and the next
                    // token's start as IdentifyTokens requires.
                    token.MoveContent(insertionStart,0, newContent.Length);
                }
                return IdentifyTokens(insertionStart, newContent.Length).ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Stands in for "&amp;" while strings are quoted, so ampersands in the input are not
        /// confused with the concatenations the quoting adds.
        /// </summary>
        private static readonly string AmpersendGuid = new Guid("871D9965-29E9-46BD-9EDA-B8FAA21E4A35").ToString("B");
        /// <summary>
        /// Every char code in three inclusive ranges, each pair giving first and last, flattened
        /// into one array.
        /// </summary>
        private static readonly char[] StaticInvalidExpressionChars = new[] { new[] { 55296, 56320 }, new[] { 56321, 57343 }, new[] { 65534, 65535 } }
            .SelectMany(l => Enumerable.Range(l[0], l[1] - l[0] + 1))
            .Select(i => (char) i)
            .ToArray();

        private static TSolriRexHelper _default;
        
        public static TSolriRexHelper Default => _default ?? (_default = new TSolriRexHelper());

        protected static GarvovexHelper<TSolriRexHelper> InnerDefault => Default;
        
        /// <summary>
        /// Wraps a name in square brackets with each "]" doubled; a name starting with "]" gets
        /// double quotes with '"' doubled instead. Example: a]b gives [a]]b].
        /// </summary>
        public virtual string QuoteFieldAndVariableName(string fieldOrVariableName)
        {
            return fieldOrVariableName.StartsWith("]")
                ? string.Format("\"{0}\"", fieldOrVariableName.Replace("\"", "\"\""))
                : string.Format("[{0}]", fieldOrVariableName.Replace("]", "]]"));
        }

        /// <summary>
        /// Undoes one quoting style, with firstChar opening and quotingChar closing; text not in
        /// the expected form comes back unchanged. openEndQuote also accepts a missing closing
        /// character, so "[ab" gives "ab", and a lone opening character gives the empty string.
        /// </summary>
        protected virtual string UnquoteFieldAndVariableName(string quotedFieldOrVariableName, char firstChar, char quotingChar,
            bool openEndQuote)
        {
            if (quotedFieldOrVariableName == null) throw new ArgumentNullException("quotedFieldOrVariableName");
            switch (quotedFieldOrVariableName.Length)
            {
                case 0:
                    return quotedFieldOrVariableName;
                case 1:
                    return quotedFieldOrVariableName[0] == firstChar && openEndQuote
                        ? string.Empty
                        : quotedFieldOrVariableName;
                default:
                    if (quotedFieldOrVariableName[0] != firstChar) return quotedFieldOrVariableName;
                    // Closing characters after the first, plus one for the opening. Example:
                    // [a]]b] gives 3 + 1 = 4.
                    int quoteStringLength =
                        quotedFieldOrVariableName.Skip(1).Count(c => (c == quotingChar)) + 1;
                    int lengthMinusOne = quotedFieldOrVariableName.Length - 1;
                    if (quotedFieldOrVariableName[lengthMinusOne] == quotingChar)
                    {
                        string replacedFrom = quotingChar.ToString();
                        string replacedTo = replacedFrom + replacedFrom;
                        // An even count with a closing last character is undoubled and accepted
                        // only if its closing characters account for the count. Example: [a]]b]
                        // gives a]b, and 1 * 2 + 2 = 4.
                        if (quoteStringLength % 2 == 0)
                        {
                            string unquoted = quotedFieldOrVariableName.Substring(1, quotedFieldOrVariableName.Length - 2).Replace(replacedTo, replacedFrom);
                            if ((unquoted.Count(c => (c == quotingChar))) * 2 + 2 == quoteStringLength)
                                return unquoted;
                            return quotedFieldOrVariableName;
                        }
                        // An odd count ending in the closing character is read as an unterminated
                        // name ending in a doubled pair: [a]] gives a], since 1 * 2 + 1 = 3.
                        if (openEndQuote)
                        {
                            string unquoted = quotedFieldOrVariableName.Substring(1).Replace(replacedTo, replacedFrom);
                            if ((unquoted.Count(c => (c == quotingChar))) * 2 + 1 == quoteStringLength)
                                return unquoted;
                        }
                        return quotedFieldOrVariableName;
                    }
                    // Without a closing last character, only an open-ended name with an odd count
                    // is accepted.
                    if (!openEndQuote)
                        return quotedFieldOrVariableName;
                    if (quoteStringLength%2==0)
                        return quotedFieldOrVariableName;
                    string replacedFromO = quotingChar.ToString();
                    string replacedToO = replacedFromO + replacedFromO;
                    string unquotedO = quotedFieldOrVariableName.Substring(1).Replace(replacedToO, replacedFromO);
                    if ((unquotedO.Count(c => (c == quotingChar))) * 2 + 1 == quoteStringLength)
                        return unquotedO;
                    return quotedFieldOrVariableName;
            }
        }

        /// <summary>
        /// Picks the style from the first character, '"' or '['; other text is returned as is.
        /// </summary>
        public virtual string UnquoteFieldAndVariableName(string quotedFieldOrVariableName, bool openEndQuote=false)
        {
            if (quotedFieldOrVariableName == null) throw new ArgumentNullException("quotedFieldOrVariableName");
            if (quotedFieldOrVariableName.StartsWith("\""))
                return UnquoteFieldAndVariableName(quotedFieldOrVariableName, '"', '"', openEndQuote);
            return quotedFieldOrVariableName.StartsWith("[")
                ? UnquoteFieldAndVariableName(quotedFieldOrVariableName, '[', ']', openEndQuote)
                : quotedFieldOrVariableName;
        }

        public virtual string GetNumberAsSpecialText(string expressionOrQuotedFieldName)
        {
            // Floor of the base-2 logarithm of the absolute value, as a ratio of base-10
            // logarithms.
            string log = string.Format("floor(log10(fabs({0}))/log10(2))", (expressionOrQuotedFieldName));
            // The value is divided by 2 to the power of that logarithm minus 30, and the printed
            // exponent is the same logarithm minus 30, so the product restores the value.
            string mantissa = string.Format("{0} / pow(2,{1}-{2})", (expressionOrQuotedFieldName), (log), 30);

            string result = string.Format(
                "purgechar(num({0},'0,,,000,.,000000000000;-0,,,000,.,000000000000;0',',.,',',,,')&'*2^('&num({1}-{2},'#,,,##0;-#,,,##0;0',',.,',',,,')&')',',')",
                (mantissa), (log), 30);
            return result;
        }

        /// <summary>
        /// Parses "&lt;mantissa&gt;*2^(&lt;exponent&gt;)" with the invariant culture; "1.5*2^(3)"
        /// gives 1.5 * 8 = 12. Throws ArgumentException when the marker is missing or a number
        /// fails to parse.
        /// </summary>
        public virtual double ToDoubleFromIxroRaDoubleBase2Format(string @this)
        {
            if (@this == null) throw new ArgumentNullException("this");
            @this = @this.Trim();
            int tail = @this.IndexOf("*2^(", StringComparison.Ordinal);
            if(tail<0)
                throw new ArgumentException("this");
            string mantissaS = @this.Substring(0, tail);
            string expS = @this.Substring(tail + 4).Trim('(', ')');
            double mantissa;
            int exp;
            if(!double.TryParse(mantissaS, NumberStyles.Any, CultureInfo.InvariantCulture, out mantissa)||!int.TryParse(expS, NumberStyles.Any, CultureInfo.InvariantCulture, out exp))
                throw new ArgumentException("this");
            return mantissa * Math.Pow(2, exp);
        }

        /// <summary>
        /// Builds nested Replace(...) calls turning each special character into its JSON escape;
        /// the first mapping becomes the innermost Replace. Backslash comes first, so backslashes
        /// added by later mappings are not escaped again.
        /// </summary>
        [Obsolete]
        public virtual string GetSpecialJsonEscapeExpression(string expression)
        {
            var cc = new[]
            {
                new { @char = '\\', from = QuoteString("\\"), to = @"\\" },
                new { @char = '"', from = QuoteString("\""), to = @"\""" },
                new { @char = '/', from = QuoteString("/"), to = @"\/" },
                new { @char = (char)8, from = string.Format("chr({0})", 8), to = @"\b" },
                new { @char = (char)12, from = string.Format("chr({0})", 12), to = @"\f" },
                new { @char = (char)10, from = string.Format("chr({0})", 10), to = @"\n" },
                new { @char = (char)13, from = string.Format("chr({0})", 13), to = @"\r" },
                new { @char = (char)9, from = string.Format("chr({0})", 9), to = @"\t" }
            };

            var remainingControlsChars =
                            Enumerable.Range(0, 65536).
                            Where(i => char.IsControl((char) i));
            remainingControlsChars =
                remainingControlsChars
                    .Except(
                    cc.Select(cc1 => (int) cc1.@char));
            var remainingControls = remainingControlsChars.Select(c => new { @char = (char)c, from = string.Format("chr({0})", c), to = string.Format("\\u{0:x4}", c) });
            var specialCharsArray = cc.Concat(remainingControls).ToArray();
            return specialCharsArray.Aggregate(expression, (expr, cc1) => Replace(expr, cc1.from, QuoteString(cc1.to)));
        }

        /// <summary>
        /// Builds a single-quoted literal in which the quote and each otherChars entry become
        /// '&amp;chr(code)&amp;' concatenations; Union drops duplicate entries since Tuple compares
        /// by value. Example: "a'b" gives 'a'&amp;chr(39)&amp;'b'.
        /// </summary>
        public virtual StringBuilder QuoteString(string text, params Tuple<char, int>[] otherChars)
        {
            var autoSpecialChars = Enumerable.Union(new[] { Tuple.Create('\'', (int)'\'') }, otherChars);
            var specialChars = autoSpecialChars.Select(t => new
            {
                text = t.Item1.ToString(CultureInfo.InvariantCulture),
                chrExpression = string.Format(CultureInfo.InvariantCulture, "'&chr({0})&'", t.Item2),
                placeholder = Guid.NewGuid().ToString("B")
            }).ToArray();

            var name = new StringBuilder(text);
            // A literal "&" is hidden so the clean-up below, which matches on "&", cannot touch
            // it; it returns as a plain "&" at the end.
            name.Replace("&", AmpersendGuid);
            // Unique placeholders first: writing chr text directly would let a later char such as
            // "(" also hit the "(" inside an earlier chr(...).
            StringBuilder withPlaceholders = specialChars.Aggregate(name, (sb, t) => sb.Replace(t.text, t.placeholder));
            StringBuilder withChrExpressions = specialChars.Aggregate(withPlaceholders, (sb, t) => sb.Replace(t.placeholder, t.chrExpression));

            var param = withChrExpressions.Insert(0, "'").Append("'");
            int length;
            // Repeats until nothing shrinks: "&''&" joins around an empty literal and "'&'" merges
            // adjacent literals.
            do
            {
                length = param.Length;
                param = param.Replace("&''&", "&").Replace("'&'", "");
            } while (length != param.Length);
            // Example: "'" becomes ''&chr(39)&'' after the loop, then chr(39)&'' here and chr(39)
            // after the trailing strip.
            StringBuilder withoutLeadingEmpty = param.Length >= 3 && param.ToString(0, 3).Equals("''&", StringComparison.Ordinal)
                ? param.Remove(0, 3)
                : param;
            int lastIndex = withoutLeadingEmpty.Length - 3;
            StringBuilder withoutTrailingEmpty = withoutLeadingEmpty.Length >= 3 && withoutLeadingEmpty.ToString(lastIndex, 3).Equals("&''", StringComparison.Ordinal)
                ? withoutLeadingEmpty.Remove(lastIndex, 3)
                : withoutLeadingEmpty;
            StringBuilder withEscapedNewlines = withoutTrailingEmpty.Replace(@"\n", @"\'&'n");
            return withEscapedNewlines.Replace(AmpersendGuid, "&");
        }

        /// <summary>
        /// Only the quote and "&amp;" become chr calls, "&amp;" as chr(38), and each loop round
        /// also strips leading and trailing empty literals. Example: "a&amp;b" gives
        /// 'a'&amp;chr(38)&amp;'b'.
        /// </summary>
        public virtual string QuoteString(string text)
        {
            // The placeholder keeps the "&" added by the chr(39) replacement from becoming
            // chr(38).
            var name = text.Replace("&", AmpersendGuid).Replace("'", "'&chr(39)&'").Replace(AmpersendGuid, "'&chr(38)&'");
            var param = "'" + name + "'";
            int length;
            do
            {
                length = param.Length;
                param = param.Replace("&''&", "&").Replace("'&'", "");
                param = param.StartsWith("''&") ? param.Substring(3) : param;
                param = param.EndsWith("&''") ? param.Remove(param.Length - 3, 3) : param;
            } while (length != param.Length);
            return param.Replace(@"\n", @"\'&'n");
        }

        [Obsolete]
        public virtual string Replace(string s, string fromstring, string tostring)
        {
            return string.Format("Replace({0},{1},{2})", s, fromstring, tostring);
        }

        /// <summary>
        /// Writes a double exactly as expression text, wrapped in "(...)" or, with dollarExpansion,
        /// "$(=...)"; zero is written as bare "0".
        /// </summary>
        public virtual string DoubleToIxroRa(double @double, bool dollarExpansion = false)
        {
            Func<string, string> encloseExpression = result =>
                string.Format(CultureInfo.InvariantCulture, dollarExpansion ? "$(={0})" : "({0})", result);
            if (@double == 0)
                return "0";
            if (@double.Equals(double.PositiveInfinity))
                return encloseExpression("-log(0)");

            if (@double.Equals(double.NegativeInfinity))
                return encloseExpression("log(0)");

            // Double.Equals treats NaN as equal to NaN, so this check matches NaN.
            if (@double.Equals(double.NaN))
                return encloseExpression("log(0)/log(0)");

            if (@double.Equals((double)(int)@double))
                return encloseExpression(@double.ToString("R", CultureInfo.InvariantCulture));

            // Splits the IEEE 754 bits: 16 low fraction bits, the 36 above them, the 11-bit
            // exponent and the sign; only whether sign is zero matters.
            var i = (ulong)BitConverter.DoubleToInt64Bits(@double);
            var rightPart = i & 0xFFFFUL;
            var numberPart = (i & 0x000FFFFFFFFF0000UL) >> 16;
            var exponentPart = (i & 0x7FF0000000000000UL) >> 52;
            var sign = (i & 0x8000000000000000UL) >> 35;

            // Removes the 1023 bias; a zero exponent field marks a subnormal, which uses -1022 and
            // has no implicit leading 1.
            var numberExponent = exponentPart != 0 ? (int)exponentPart - 1023 : -1022;
            // The hex literal is the fraction with the point 16 bits from the right, so the value
            // is it times 2 to this. Example: 0.5 has exponent field 1022, fraction 0:
            // numberExponent -1, rightExponent -37; hex 1000000000.0000 is 2^36, and 2^36 * 2^-37
            // = 0.5.
            var rightExponent = numberExponent - 52 + 16;
            // Outside -1074 to 1023 the power is written as pow(2,-36)*pow(2,numberExponent), the
            // same product.
            var result = "{0}num#('{1}{2:X9}.{3:X4}','(HEX)','.',',')" +
                         (-1074 <= rightExponent && rightExponent <= 1023
                             ? "*pow(2,{4})"
                             : "*pow(2,{5})*pow(2,{6})");

            result = string.Format(CultureInfo.InvariantCulture, result, sign == 0 ? "" : "-", exponentPart == 0 ? "" : "1",
                numberPart, rightPart, rightExponent, -36, numberExponent);

            return encloseExpression(result);
        }

        public virtual string ToIxroRaSetAnalysisValueString(string @this)
        {
            return !@this.StartsWith("'") ? @this.Quote('\'', '\'', '\'', true, null, true) : @this.Quote('"', '"', '"', true, null, true);
        }

        /// <summary>
        /// Reports whether text is an expression and, through isSupported, whether its form is
        /// supported. Blank text never is; a leading "=" makes it one when anything but "="
        /// follows; with a text source other input is literal. The remaining paths report an
        /// expression, starting with leading whitespace as unsupported.
        /// </summary>
        public virtual bool IsExpression(string expression, bool sourceExpectText, out bool isSupported)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                isSupported = true;
                return false;
            }
            if (expression.StartsWith("="))
            {
                isSupported = true;
                return !string.IsNullOrWhiteSpace(expression.TrimStart('='));
            }
            if (sourceExpectText)
            {
                isSupported = true;
                return false;
            }
            isSupported = !char.IsWhiteSpace(expression[0]);
            if (!isSupported)
                return true;

            expression = expression.TrimStart(new char[0]);
            isSupported = !expression.StartsWith("=");
            if (!isSupported)
                return true;

            if (string.IsNullOrWhiteSpace(expression.TrimStart('=')))
            {
                isSupported = true;
                return false;
            }
            expression = expression.Substring(1).TrimStart(new char[0]);
            isSupported = !expression.StartsWith("=") && (!string.IsNullOrWhiteSpace(expression));
            return true;
        }

        /// <summary>
        /// Strips leading whitespace, every leading "=" and whitespace after them from a supported
        /// expression; "= Sum(x)" gives "Sum(x)".
        /// </summary>
        public virtual string DenormalizeExpression(string expression, bool sourceExpectText)
        {
            bool isSupported;
            return IsExpression(expression, sourceExpectText, out isSupported) && isSupported ?
                       expression.TrimStart(new char[0]).TrimStart(new[] { '=' }).TrimStart(new char[0])
                       : expression;
        }
        /// <summary>
        /// "=a" and "==a" both give "=a".
        /// </summary>
        public virtual string NormalizeExpression(string expression)
        {
            return new StringBuilder("=", expression.Length + 1).Append(DenormalizeExpression(expression, false)).ToString();
        }
        /// <summary>
        /// Returns "$(=", the quoted denormalized expression with "(" and ")" as chr calls, then
        /// ")". errorResilient instead builds a Pick/If template combining it with errorText, or
        /// null() when none is given.
        /// </summary>
        public virtual string DollarExpansion(string expression, bool errorResilient = false, bool nullIsError = false, string errorText = null)
        {
            expression = DenormalizeExpression(expression, false);
            if (!errorResilient)
                return QuoteString(expression,Tuple.Create(')', (int)')'),Tuple.Create('(', (int)'(')).
                    Insert(0, "$(=").Append(")").ToString();
            // Runs before building the expression, so errorText is already quoted when it is used
            // below.
            errorText = errorText == null ? "null()" : QuoteString(errorText);
            // nullIsError wraps the expression as If(IsNull(x),errorText,x) before quoting.
            var e = QuoteString(nullIsError
                                    ? string.Format(CultureInfo.InvariantCulture, "If(IsNull({0}),{1},{0})", expression, errorText)
                                    : expression, Tuple.Create(')', (int)')'), Tuple.Create('(', (int)'(')
            );
            var builder =
                new StringBuilder().
                AppendFormat(CultureInfo.InvariantCulture,
                             "(\n$(=Pick(If(Mid('$(=Replace('_'&(\n$(={0})\n/**/),chr(39),chr(39)&chr(39))) ',1,1)<>'_',1,2),{1},{0}))\n/**/)"
                             ,e,errorText);
            return builder.ToString();
        }

        protected GarvovexHelper()
        {
        }

        public virtual char[] InvalidExpressionChars
        {
            get { return StaticInvalidExpressionChars; }
        }

        /// <summary>
        /// A plain text search, so "$(" inside a string or comment also counts.
        /// </summary>
        public virtual bool HasDollarEvaluation(string expression)
        {
            return expression.Contains("$(");
        }

        /// <summary>
        /// Compares only the totals of "(" and ")", so ")(" counts as balanced; null or empty is
        /// balanced.
        /// </summary>
        public virtual bool HasUnbalancedParenthesis(string expression)
        {
            return String.IsNullOrEmpty(expression)?false: expression.Select(c=>
                {
                    switch (c)
                    {
                        case '(':
                            return 1;
                        case ')':return -1;
                        default:return 0;
                    }
                }).Sum()!=0;
        }

        /// <summary>
        /// Returns the index of the closing sequence's last character; startIndex when a delimiter
        /// is empty, the opening is not at startIndex, or the text ends unclosed without
        /// allowOpenEnd; expression.Length when open ends are allowed. Example: "'a''b'" with all
        /// three "'" returns 5.
        /// </summary>
        protected int TrySkipQuote(string expression, int startIndex, string openingQuote, string closingQuote, string escape,bool allowOpenEnd)
        {
            if (string.IsNullOrEmpty(openingQuote) || string.IsNullOrEmpty(closingQuote)) return startIndex;
            if (expression.Length < startIndex + openingQuote.Length || !expression.Substring(startIndex, openingQuote.Length).Equals(openingQuote, StringComparison.Ordinal)) return startIndex;
            bool hasEscape = !string.IsNullOrWhiteSpace(escape);
            var escapedClosingQuote = escape + closingQuote;
            var escapedEscape = escape + escape;
            char escapeFirst = hasEscape ? escape[0] : '\0';
            char closingQuoteFirst = closingQuote[0];
            int escapedClosingQuoteLength = escapedClosingQuote.Length;
            int escapedEscapeLength = escapedEscape.Length;
            int expLength = expression.Length;
            int longestTokenLength = Math.Max(escapedClosingQuoteLength, escapedEscapeLength);
            for (int i = startIndex + openingQuote.Length; i < expression.Length; i++)
            {
                // Skips both halves of a surrogate pair so neither is matched as a delimiter.
                if (char.IsHighSurrogate(expression, i))
                {
                    i++;
                    continue;
                }
                char ch = expression[i];
                if ((ch != escapeFirst) && (ch != closingQuoteFirst)) continue;
                var sub = expression.Substring(i, Math.Min(longestTokenLength, expLength - i));
                if (hasEscape)
                {
                    if (sub.StartsWith(escapedClosingQuote, StringComparison.Ordinal))
                    {
                        i += escapedClosingQuoteLength - 1;
                        continue;
                    }
                    if (sub.StartsWith(escapedEscape, StringComparison.Ordinal))
                    {
                        i += escapedEscapeLength - 1;
                        continue;
                    }
                }
                if (!sub.StartsWith(closingQuote, StringComparison.Ordinal))
                    throw new NotSupportedException();
                return i + closingQuote.Length - 1;
            }
            return allowOpenEnd ? expression.Length : startIndex;
        }

        /// <summary>
        /// Finds the match for a call opened by methodAndParenthesis, which counts as one open.
        /// Returns the closing sequence's first character index, or startIndex when nothing
        /// matches. Example: "f(a(b))" with "f(", "(", ")" counts 1, 2, 1, 0 and returns 6.
        /// </summary>
        protected int TrySkipParenthesis(string text, int startIndex, string methodAndParenthesis, string openingParentheis, string closingParenthesis)
        {
            if (string.IsNullOrEmpty(methodAndParenthesis) || string.IsNullOrEmpty(openingParentheis) || string.IsNullOrEmpty(closingParenthesis)) return startIndex;
            if (text.Length < startIndex + methodAndParenthesis.Length || !text.Substring(startIndex, methodAndParenthesis.Length).Equals(methodAndParenthesis, StringComparison.Ordinal)) return startIndex;
            int counter = 1;
            char openingFirst = openingParentheis[0];
            char closingFirst = closingParenthesis[0];
            int openingLength=openingParentheis.Length;
            int closingLength=closingParenthesis.Length;
            int textLength=text.Length;
            int longestTokenLength = Math.Max(openingLength, closingLength);
            for (int i = startIndex + methodAndParenthesis.Length; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text, i))
                {
                    i++;
                    continue;
                }
                char ch = text[i];
                if (ch != openingFirst && ch != closingFirst)
                    continue;
                var sub = text.Substring(i, Math.Min(longestTokenLength, textLength - i));
                if (sub.StartsWith(openingParentheis, StringComparison.Ordinal))
                {
                    counter++;
                }
                else if (sub.StartsWith(closingParenthesis, StringComparison.Ordinal))
                {
                    counter--;
                    if (counter == 0) return i;
                }
                else throw new NotSupportedException();
            }
            return startIndex;
        }
        
        #region Expression

        /// <summary>
        /// Returns each distinct text of the Expression parts outside comments. Unless skipped,
        /// every newline token becomes "\r\n". When the source is not text, comments are first
        /// emptied, open strings closed and edge whitespace tokens blanked.
        /// </summary>
        public virtual string[] ExpressionToRelevantEvaluations(string expression, bool sourceExpectText, bool skipCrlfNormalization)
        {
            var internalExpression = Expression.ExpressionToTokens(expression);
            var parts = Expression.ExpressionToParts(internalExpression, 0, internalExpression.Tokens.Count - 1);
            if (!skipCrlfNormalization)
            {
                foreach (var token in parts.Expression.Tokens)
                    if (token.Type == Expression.TokenType.CrLf)
                        token.ReplaceContent("\r\n");
            }
            if (!sourceExpectText)
            {
                // Copied to an array because ClearContent and CompleteQuoting change SubParts and
                // token lists during the loop.
                foreach (var part in parts.Y(p => p.SubParts).Reverse().ToArray())
                {
                    switch (part.Type)
                    {
                        case Expression.PartType.Comment:
                            part.ClearContent();
                            break;
                        case Expression.PartType.QuoteString:
                        case Expression.PartType.DoubleQuoteString:
                        case Expression.PartType.SquareBracketString:
                            part.CompleteQuoting();
                            break;
                    }
                }
                foreach (var part in parts.Y(p => p.SubParts).Where(p => p.Type == Expression.PartType.Expression))
                    part.Trim();
            }
            var result = parts.Y(p => p.Type != Expression.PartType.Comment ? p.SubParts : null)
                .Where(p => p.Type == Expression.PartType.Expression)
                .Select(p => p.PartContent)
                .Distinct()
                .ToArray();
            return result;
        }

        /// <summary>
        /// Builds expression text yielding a header: the text becomes a quoted literal with "$("
        /// disabled, and each dollar expansion is swapped for a marker and then its own evaluation.
        /// A leading-"=" expression from a text source is stripped first and the result wrapped
        /// once more.
        /// </summary>
        public string ExpressionToHeader(string expression, bool sourceExpectText, bool skipCrLfNormalization=true)
        {
            bool isSupported;

            bool isNonLiteralExpression = sourceExpectText && IsExpression(expression, sourceExpectText, out isSupported);
            if (isNonLiteralExpression)
                expression = DenormalizeExpression(expression, true);

            var internalExpression = Expression.ExpressionToTokens(expression);
            var parts = Expression.ExpressionToParts(internalExpression, 0, internalExpression.Tokens.Count - 1);
            // The selector gives no children for DollarExpansion parts, so nested expansions are
            // not handled separately.
            var individualParts = parts.Y(p => p.Type == Expression.PartType.DollarExpansion ? null : p.SubParts).ToArray();
            if (isNonLiteralExpression)
            {
                foreach (var p in individualParts)
                    p.CompleteQuoting();
            }
            var expressionsInIndividualParts = individualParts.Where(p => p.Type == Expression.PartType.DollarExpansion).ToArray();
            var originalToReplacedMapping = new Dictionary<string, string>();
            // Fresh per call; they tag an expansion's start, its value's start and a null value so
            // the Replace wrapper below can remove them.
            var expansionStartGuid = Guid.NewGuid().ToString("B");
            var nullValueGuid = Guid.NewGuid().ToString("B");
            var valueStartGuid = Guid.NewGuid().ToString("B");
            var presenceOfHiddenBlock = false;
            foreach (var p in expressionsInIndividualParts)
            {
                var subExpression = p.SubParts.First(p0 => p0.Type == Expression.PartType.Expression);
                var subExpressionGuid = Guid.NewGuid().ToString("N");
                var originalContent = subExpression.PartContent;
                var originalPartContent = p.PartContent;
                // Done first: it rebuilds p's token list from its children, so p.Tokens below
                // includes the new token and ends with the ")" token.
                subExpression.ReplaceContent(subExpressionGuid);
                // The marker "$_!<guid>!" has no bracket, quote or "$(" for QuoteString or the
                // "$(" escaping to alter; "N" GUIDs are hex digits only.
                p.Tokens[0].ReplaceContent("$_");
                p.Tokens[1].ReplaceContent("!");
                p.Tokens[p.Tokens.Count - 1].ReplaceContent("!");
                string toBeReplacedExpr=p.PartContent;
                string options = originalContent.StartsWith("#=", StringComparison.Ordinal)
                                     ? "#="
                                     : originalContent.StartsWith("=", StringComparison.Ordinal)
                                           ? "="
                                           : originalContent.StartsWith("#", StringComparison.Ordinal)
                                                 ? "#"
                                                 : "";
                var exp = originalContent.Substring(options.Length);
                // "#=" and blank expansions get their original text back, which stays a live "$("
                // since it is restored after the escaping.
                if (options.StartsWith("#=") || string.IsNullOrWhiteSpace(exp))
                {
                    originalToReplacedMapping[toBeReplacedExpr] = originalPartContent;
                    continue;
                }
                presenceOfHiddenBlock = true;
                // With "=" the value maps nulls to the null GUID; with "#" or no prefix the body
                // is treated as a field name, quoted as both string and name. Single quotes in the
                // value are doubled either way.
                var replacedOptionalExpr = options.EndsWith("=")
                                     ? string.Format(CultureInfo.InvariantCulture,
                                                     "Replace(If(IsNull({0}),'{1}',{0}),chr(39),chr(39)&chr(39))", exp, nullValueGuid)
                                     : string.Format(CultureInfo.InvariantCulture,
                                                     "If(IsNull(FieldValueCount({0})) and IsNull(GetCurrentField({1})),Replace({1},chr(39),chr(39)&chr(39)))", 
                                                     (QuoteString(exp)), 
                                                     (QuoteFieldAndVariableName(exp)));
                var replacement = string.Format(CultureInfo.InvariantCulture, "{3}$(='{2}'&{1})",
                                            options,
                                            replacedOptionalExpr,
                                            valueStartGuid, expansionStartGuid);

                originalToReplacedMapping[toBeReplacedExpr] = replacement;
            }

            // Quotes the rewritten text with "(" and ")" as chr calls and breaks each remaining
            // "$(" into "$'&'(" so it is not expanded; markers pass unchanged.
            var builder = QuoteString(parts.PartContent,Tuple.Create(')', (int)')'),Tuple.Create('(', (int)'(')).Replace("$(", "$'&'(");
            foreach (var kv in originalToReplacedMapping)
                builder = builder.Replace(kv.Key, kv.Value);

            // Removes the GUID markers. A value wrapped as expansionStartGuid+valueStartGuid+nullValueGuid
            // came from a null result and becomes $(=Null()).
            var calcBuilder = !presenceOfHiddenBlock
                                 ? builder.ToString()
                                 : string.Format(CultureInfo.InvariantCulture,
                                                 "Replace(\n"+
                                                 "Replace(\n" +
                                                 "Replace({0}\n" +
                                                 ",'{2}{1}{3}','$(=Null())')\n" + 
                                                 ",'{2}{1}','')\n"+
                                                 ",'{2}','')", builder, valueStartGuid, expansionStartGuid, nullValueGuid);
            
            // The stripped "=" form is evaluated once more inside $(=...) with quotes doubled, and
            // the markers this adds are removed by the outer Replace calls.
            if(isNonLiteralExpression)
                calcBuilder = string.Format(CultureInfo.InvariantCulture,
                                            "Replace(Replace('{0}$(='{1}'&Replace($(=\n{2}\n)/**/\n, chr(39), chr(39) & chr(39)))','{0}{1}',''),'{0}','')",
                                            expansionStartGuid, valueStartGuid,
                                            calcBuilder);

            return calcBuilder;
        }

        #endregion
    }
}
