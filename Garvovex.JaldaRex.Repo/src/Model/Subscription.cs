/*
 * Plain holders: Subscription groups a task with its trigger and report entry, and DataPage
 * carries one page of results plus a total, with ApiDataPage adding offset and limit.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Subscription
    {
        public Guid Id { get; set; }
        public PublishReportTask Task { get; set; }
        public TimeBasedTrigger TaskTrigger { get; set; }
        public PublishReportTaskReport TaskReport { get; set; }
        public bool IsOwner { get; set; }
    }

    public class DataPage<T>
    {
        public IList<T> Result;
        public int Total;
    }

    public class ApiDataPage<T> : DataPage<T>
    {                
        public int Offset;        
        public int Limit;
    }
}
