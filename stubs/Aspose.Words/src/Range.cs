// Stands in for Aspose.Words' Range (the text of a node and find-and-replace over it) and
// Aspose.Words.Replacing (IReplacingCallback, ReplacingArgs, ReplaceAction). Matches are found
// paragraph by paragraph in the text of the runs and may span several runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Replacing;

namespace Aspose.Words
{
    public class Range
    {
        private readonly Node node;

        internal Range(Node node) { this.node = node; }

        public string Text => node.GetText();

        /// <summary>Replaces every literal occurrence; returns how many were replaced.</summary>
        public int Replace(string oldValue, string newValue, bool isMatchCase, bool isMatchWholeWord)
        {
            if (string.IsNullOrEmpty(oldValue)) return 0;
            var pattern = Regex.Escape(oldValue);
            if (isMatchWholeWord) pattern = @"\b" + pattern + @"\b";
            var regex = new Regex(pattern, isMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            return Replace(regex, newValue ?? "", null, true);
        }

        /// <summary>
        /// Calls the callback for each match, in document order when isForward, else from the last
        /// match backwards; the callback decides whether ReplacingArgs.Replacement goes in, whether
        /// the match is skipped, or whether the search stops.
        /// </summary>
        public int Replace(Regex pattern, IReplacingCallback handler, bool isForward)
            => Replace(pattern, "", handler, isForward);

        private int Replace(Regex pattern, string replacement, IReplacingCallback handler, bool isForward)
        {
            var paragraphs = new List<Paragraph>();
            if (node is Paragraph p) paragraphs.Add(p);
            else if (node is CompositeNode c) paragraphs.AddRange(c.Descendants().OfType<Paragraph>());
            else if (node.ParentNode is Paragraph owner) paragraphs.Add(owner);
            if (!isForward) paragraphs.Reverse();

            int count = 0;
            foreach (var para in paragraphs)
            {
                // A paragraph removed by an earlier callback is no longer searched.
                if (para.ParentNode == null && para != node) continue;
                var text = TextOf(para, null);
                var matches = pattern.Matches(text).Cast<Match>().Where(m => m.Length > 0).ToList();
                if (node is Run onlyRun)
                {
                    var runStart = StartOf(para, onlyRun);
                    matches = matches.Where(m => m.Index >= runStart && m.Index + m.Length <= runStart + onlyRun.Text.Length).ToList();
                }
                if (!isForward) matches.Reverse();
                int shift = 0;
                foreach (var m in matches)
                {
                    var args = new ReplacingArgs(m, RunAt(para, m.Index + shift), replacement);
                    var action = handler?.Replacing(args) ?? ReplaceAction.Replace;
                    if (action == ReplaceAction.Stop) return count;
                    if (action == ReplaceAction.Skip) continue;
                    var with = args.Replacement ?? "";
                    ReplaceText(para, m.Index + shift, m.Length, with);
                    if (isForward) shift += with.Length - m.Length;
                    count++;
                }
            }
            return count;
        }

        private static string TextOf(Paragraph para, List<(Run run, int start)> map)
        {
            var sb = new StringBuilder();
            foreach (var run in para.children.OfType<Run>())
            {
                map?.Add((run, sb.Length));
                sb.Append(run.Text);
            }
            return sb.ToString();
        }

        private static int StartOf(Paragraph para, Run run)
        {
            var map = new List<(Run run, int start)>();
            TextOf(para, map);
            return map.First(x => x.run == run).start;
        }

        private static Run RunAt(Paragraph para, int index)
        {
            var map = new List<(Run run, int start)>();
            TextOf(para, map);
            return map.FirstOrDefault(x => x.start <= index && index < x.start + x.run.Text.Length).run;
        }

        /// <summary>
        /// Replaces [index, index+length) of the paragraph's run text: the replacement goes into the
        /// run where the match starts (keeping its formatting), the rest of the match is cut out of
        /// the following runs, which stay in place even when empty.
        /// </summary>
        private static void ReplaceText(Paragraph para, int index, int length, string replacement)
        {
            var map = new List<(Run run, int start)>();
            TextOf(para, map);
            bool placed = false;
            int end = index + length;
            foreach (var (run, start) in map)
            {
                int runEnd = start + run.Text.Length;
                if (runEnd <= index || start >= end || run.Text.Length == 0) continue;
                int from = Math.Max(index, start) - start;
                int to = Math.Min(end, runEnd) - start;
                run.Text = run.Text.Substring(0, from) + (placed ? "" : replacement) + run.Text.Substring(to);
                placed = true;
            }
        }
    }
}

namespace Aspose.Words.Replacing
{
    public enum ReplaceAction { Replace, Skip, Stop }

    public interface IReplacingCallback
    {
        ReplaceAction Replacing(ReplacingArgs args);
    }

    public class ReplacingArgs
    {
        internal ReplacingArgs(System.Text.RegularExpressions.Match match, Node matchNode, string replacement)
        {
            Match = match;
            MatchNode = matchNode;
            Replacement = replacement;
        }

        public System.Text.RegularExpressions.Match Match { get; }

        /// <summary>The run in which the match starts.</summary>
        public Node MatchNode { get; }

        public string Replacement { get; set; }
    }
}
