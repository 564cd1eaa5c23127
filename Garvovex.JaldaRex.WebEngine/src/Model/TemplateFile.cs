/*
 * Plain data holder for a template file: its id, title, description, default flag, type text, the
 * stored file's id and name, when it was last updated and which file extensions it accepts.
 */
using Newtonsoft.Json;
using NodaTime;
using NodaTime.Serialization.JsonNet;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TemplateFile
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }

        public string Type { get; set; }

        public Guid FileId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// LocalDateTime carries no time zone or offset, so every reader and writer of this value
        /// has to agree on which zone it means.
        /// </summary>
        public LocalDateTime LastUpdate { get; set; }

        public List<string> SupportedExtensions { get; set; }
    }
}
