/*
 * Gathers info and error messages from an operation, together with a Success flag that the caller
 * sets. Errors get an "ERROR message :" prefix, and the three-argument WriteInfo builds a deletion
 * notice naming the entity type and id.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ResultLog
    {
        public ResultLog()
        {
            Infos = new List<string>();
            Errors = new List<string>();
        }
        
        public List<string> Errors { get; set; }

        public bool Success { get; set; }

        public List<string> Infos;

        internal void WriteError(string errMessage)
        {
            Errors.Add($"ERROR message : {errMessage}");
        }

        internal void WriteInfo(string infoMessage)
        {
            Infos.Add(infoMessage);
        }

        internal void WriteInfo(string entityType, Guid entityId, string info)
        {
            WriteInfo($"Deleting {entityType} with id '{entityId}' : {info}");
        }
    }
}
