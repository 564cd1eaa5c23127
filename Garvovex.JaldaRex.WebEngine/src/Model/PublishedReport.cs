/*
 * Carries one published report as a settable data object with no behaviour of its own; Size and
 * Pages are nullable and may be absent.
 */
using System;
using System.Collections.Generic;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PublishedReport
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public LocalDateTime Created { get; set; }
        public LocalDateTime LastUpdate { get; set; }
        public string OutputFormat { get; set; }
        public string Error { get; set; }
        public int? Size { get; set; }
        public int? Pages { get; set; }
        public bool Read { get; set; }
        public bool Hidden { get; set; }
        public string Status { get; set; }
        public bool IsSubscription { get; set; }
        public File File { get; set; }
        public bool Starred { get; set; }
        /// <summary>
        /// Values are untyped objects under string keys; SortedDictionary enumerates them in key
        /// order rather than insertion order, and Add throws on a duplicate key.
        /// </summary>
        public SortedDictionary<string, object> AdvancedSettings { get; set; }
    }
}
