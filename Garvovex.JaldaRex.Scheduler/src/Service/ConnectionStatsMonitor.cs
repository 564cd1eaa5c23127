/*
 * Tracks the load on one engine connection and learns how long work on it takes. Requests are
 * recorded with a predicted processing time on arrival and removed on response, with running
 * totals and counts kept under _loadRequestLock. Responses also feed exponential moving averages,
 * one per connection-and-correlation key and one shared by requests that have no key. Allocation
 * status messages feed separate moving averages of startup and shutdown duration, and each accepts
 * only messages newer than the last one applied. The connection string passed in fixes which
 * requests and responses this instance accepts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Service
{
  public class ConnectionStatsMonitor : IConnectionStatsMonitor
  {
    /// <summary>
    /// Each alpha is the weight of the newest sample in new = alpha*sample + (1 - alpha)*old. The
    /// lower value for unknown keys makes that shared average change more slowly.
    /// </summary>
    const double MovingAvgAlphaForStartup = 0.3;
    const double MovingAvgAlphaForShutdown = 0.3;
    const double MovingAvgAlphaForStatId = 0.3;
    const double MovingAvgAlphaForUnknownStatId = 0.1;

    static readonly NPLog _log = NPLogManager.GetLogger(typeof(ConnectionStatsMonitor));

    private readonly Dictionary<Guid, LoadRequest> _loadRequests = new Dictionary<Guid, LoadRequest>();
    private readonly object _loadRequestLock = new Object();
    /// <summary>
    /// Keyed by GetStatKeyFor's output; holds the learned processing time for each key.
    /// </summary>
    private readonly ConcurrentDictionary<string, double> _movingAvgLoadByStatId = new ConcurrentDictionary<string, double>();
    private readonly string _connectionString;
    
    private int _currentRequestCount;
    private int _processedRequestsCount;
    private long _currentProcessingTime;
    private long _currentPrioritizedProcessingTime;
    private double _movingAvgLoadForUnknwownStatId;
    /// <summary>
    /// Null until a first positive sample arrives; the properties below supply defaults until then.
    /// </summary>
    private int? _shutdownTime;
    private int? _startupTime;
    private double _dynamicConnectionWeight;

    private DateTime _lastStartupOnTimestamp = DateTime.MinValue;
    private DateTime _lastShutdownOnTimestamp = DateTime.MinValue;


    public ConnectionStatsMonitor(string connectionString, double initialAvgLoad)
    {
      CurrentProcessingTime = 0;
      _connectionString = connectionString;
      // A non-positive or NaN seed falls back to 1000, so unknown requests never predict zero or
      // NaN load.
      if (initialAvgLoad <= 0 || Double.IsNaN(initialAvgLoad))
      {
        initialAvgLoad = 1000;
      }

      _movingAvgLoadForUnknwownStatId = initialAvgLoad;
      DynamicConnectionWeight = 1d;
    }

    public int AvgLoadForUnknownStatsId
    {
      get
      {
        // Truncates, whereas PredictLoadByKey rounds: an average of 1099.7 reads here as 1099 but
        // predicts 1100.
        return (int)_movingAvgLoadForUnknwownStatId;
      }
    }

    public DateTime? DynamicWeightLastUpdate { get; set; }

    public double DynamicConnectionWeight
    {
      get
      {
        lock (_loadRequestLock)
        {
          return _dynamicConnectionWeight;
        }
      }
      set
      {
        lock(_loadRequestLock)
        {
          _dynamicConnectionWeight = value;
        }
      }
    }

    public int ProcessedRequestsCount
    {
      get
      {
        lock (_loadRequestLock)
        {
          return _processedRequestsCount;
        }
      }
    }

    public int CurrentRequestsCount
    {
      get
      {
        lock (_loadRequestLock)
        {
          return _currentRequestCount;
        }
      }
    }

    public long CurrentProcessingTime
    {
      get
      {
        lock (_loadRequestLock)
        {
          return _currentProcessingTime;
        }
      }
      private set
      {
        lock (_loadRequestLock)
        {
          // Clamped at zero, so subtracting a removed request never pushes the total negative.
          // These setters lock again when called from inside RemoveRequest and AddRequest, which
          // works because C# locks are reentrant.
          _currentProcessingTime = Math.Max(0, value);
        }
      }
    }

    public long CurrentPrioritizedProcessingTime 
    {
      get
      {
        lock (_loadRequestLock)
        {
          return _currentPrioritizedProcessingTime;
        }
      }
      private set
      {
        lock (_loadRequestLock)
        {
          _currentPrioritizedProcessingTime = Math.Max(0, value);
        }
      }
    }

    public int StartupTime
    {
      get
      {
        // With no sample, startup is assumed to take 5000 ms. Shutdown defaults to a tenth of the
        // current startup figure, which is 500 ms in that case.
        return _startupTime ?? 5000;
      }
    }

    public int ShutdownTime
    {
      get
      {
        return _shutdownTime ?? StartupTime / 10;
      }
    }

    public void Notify(IContentRequest request)
    {
      // A monitor only handles traffic for its own connection string; any other request throws.
      if (request.ConnectionString != _connectionString)
      {
        throw new Exception("Wrong connection id");
      }

      var predictedLoad = PredictLoad(request);

      AddRequest(request, predictedLoad);
    }

    public void Notify(IContentResponse response)
    {
      if (response.ConnectionString != _connectionString)
      {
        throw new Exception("Wrong connection string");
      }

      // Statistics are updated even when the request was not tracked, because UpdateLoadStats
      // needs only the response.
      RemoveRequest(response.RequestId);
      UpdateLoadStats(response);
    }

    public bool Notify(EngineAllocationStatusMessage.ConnectionAllocation status)
    {
      if (status.Status == EngineAllocationStatusMessage.ConnectionStatus.Connected)
      {
        // Repeated or older allocation snapshots are ignored by comparing timestamps. A return of
        // true means a time was updated.
        if (status.StartupMillis.HasValue && status.AllocationMapTimestamp > _lastStartupOnTimestamp)
        {
          _lastStartupOnTimestamp = status.AllocationMapTimestamp;
          UpdateStartupTime(status.StartupMillis.Value);
          return true;
        }
      }

      if (status.Status == EngineAllocationStatusMessage.ConnectionStatus.Disconnected)
      {
        if (status.ShutdownMillis.HasValue && status.AllocationMapTimestamp > _lastShutdownOnTimestamp)
        {
          _lastShutdownOnTimestamp = status.AllocationMapTimestamp;
          UpdateShutdownTime(status.ShutdownMillis.Value);
          return true;
        }
      }

      return false;
    }

    private void UpdateStartupTime(int startupMillis)
    {
      if (startupMillis <= 0)
      {
        // Ignore
        return;
      }

      if (_startupTime.HasValue)
      {
        // Example: a current value of 5000 and a sample of 2000 give 0.3*2000 + 0.7*5000 = 4100.
        _startupTime = Convert.ToInt32(MovingAvgAlphaForStartup * startupMillis + (1 - MovingAvgAlphaForStartup) * _startupTime.Value);
      }
      else
      {
        _startupTime = startupMillis;
      }
    }

    private void UpdateShutdownTime(int shutdownMillis)
    {
      if (shutdownMillis <= 0)
      {
        // Ignore
        return;
      }

      if (_shutdownTime.HasValue)
      {
        _shutdownTime = Convert.ToInt32(MovingAvgAlphaForShutdown * shutdownMillis + (1 - MovingAvgAlphaForShutdown) * _shutdownTime.Value);
      }
      else
      {
        _shutdownTime = shutdownMillis;
      }
    }

    private bool RemoveRequest(Guid requestId)
    {
      lock (_loadRequestLock)
      {
        LoadRequest loadRequest;

        if (!_loadRequests.TryGetValue(requestId, out loadRequest))
        {
          _log.DebugFormat("Cannot remove request {0} from load balancing. Not found in connection stats monitor",
            requestId);
          return false;
        }
        // Subtracts the same values AddRequest added. PrioritizedProcessingTime is recomputed from
        // the stored priority and time, so the two match.
        CurrentProcessingTime -= loadRequest.ProcessingTime;
        CurrentPrioritizedProcessingTime -= loadRequest.PrioritizedProcessingTime;
        _currentRequestCount--;
        _loadRequests.Remove(requestId);
        return true;
      }
    }

    private void AddRequest(IContentRequest request, int predictedLoad)
    {
      var loadRequest = new LoadRequest
        {
          RequestId = request.RequestId,
          ProcessingTime = predictedLoad,
          Priority = request.Priority
        };
        
      lock (_loadRequestLock)
      {
        // A repeated notification for the same request id changes nothing, so totals are not
        // counted twice.
        if (_loadRequests.ContainsKey(loadRequest.RequestId))
        {
          // Request already added.
          return;
        }

        _loadRequests.Add(loadRequest.RequestId, loadRequest);
        CurrentProcessingTime += loadRequest.ProcessingTime;
        CurrentPrioritizedProcessingTime += loadRequest.PrioritizedProcessingTime;
        // _processedRequestsCount only grows and counts every accepted request.
        // _currentRequestCount is the in-flight count that RemoveRequest lowers.
        _processedRequestsCount++;
        _currentRequestCount++;
      }
    }

    private int PredictLoad(IContentRequest request)
    {
      var key = GetStatKeyFor(request);
      return PredictLoadByKey(key);
    }

    private int PredictLoadByKey(string key)
    {
      double load;
      // A null key (no connection id or no correlation id) or a key never seen falls back to the
      // shared unknown-key average.
      if (key != null && _movingAvgLoadByStatId.TryGetValue(key, out load))
      {
        return (int) Math.Round(load);
      }
      return (int) Math.Round(_movingAvgLoadForUnknwownStatId);
    }

    private string GetStatKeyFor(IContentResponse response)
    {
      if (response.ConnectionId == default(Guid) ||
        response.Performance == null ||
        response.Performance.StatsCorrelationId == null)
      {
        return null;
      }
      // The key is the connection id in "N" format (32 hex digits, no hyphens) joined by "#" to
      // the correlation id. It must have the same form as the request-side key for predictions to
      // find learned values.
      return $"{response.ConnectionId.ToString("N")}#{response.Performance.StatsCorrelationId}";
    }

    private string GetStatKeyFor(IContentRequest request)
    {
      if (request.ConnectionId == default(Guid) ||
        request.StatsCorrelationId == null)
      {
        return null;
      }
      return $"{request.ConnectionId.ToString("N")}#{request.StatsCorrelationId}";
    }

    private class LoadRequest
    {
      const int MediumPriority = 5;

      private int _priority = MediumPriority; // Default priority

      public Guid RequestId { get; set; }
      public int Priority
      {
        get { return _priority; }
        // Priority is clamped to the range 0 to 10, with 5 as the neutral default.
        set { _priority = Math.Max(0, Math.Min(value, 10)); }
      }

      public int ProcessingTime { get; set; }
      public int PrioritizedProcessingTime
      {
        // Scales the time by 2^(Priority-5) with a floor of 1. Priority 7 with 300 ms gives 1200,
        // priority 5 keeps 300, and priority 0 with 10 ms gives 0.3125, which is raised to 1.
        get { return Convert.ToInt32(Math.Max(1.0, Math.Pow(2, Priority - MediumPriority) * ProcessingTime)); }
      }
      
      protected bool Equals(LoadRequest other)
      {
        return RequestId.Equals(other.RequestId);
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((LoadRequest) obj);
      }

      public override int GetHashCode()
      {
        return RequestId.GetHashCode();
      }
    }

    private void UpdateLoadStats(IContentResponse response)
    {
      var key = GetStatKeyFor(response);
      if (key == null)
      {
        return;
      }

      int procTime = response.Performance.ProcessingTime;
      if (procTime <= 0)
      {
        _log.Warn($"No processing time information for response {response.RequestId}. Statistics won't be updated.", response.LoggingContext());
        return;
      }
      
      // The first sample for a key becomes its average, and later ones blend in at 0.3. The
      // unknown-key average takes in every keyed sample at 0.1; for example, 1000 and a 2000 ms
      // sample give 1100.
      _movingAvgLoadByStatId.AddOrUpdate(key, id => procTime, (id, currentAvg) => MovingAvgAlphaForStatId*procTime + (1 - MovingAvgAlphaForStatId)*currentAvg);
      _movingAvgLoadForUnknwownStatId = MovingAvgAlphaForUnknownStatId * procTime + (1 - MovingAvgAlphaForUnknownStatId) * _movingAvgLoadForUnknwownStatId;
    }
  }
}
