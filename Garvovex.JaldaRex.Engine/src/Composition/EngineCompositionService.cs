namespace Garvovex.JaldaRex.Engine.Composition
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;

	using Autofac;
	using Autofac.Features.Indexed;

	using EasyNetQ;

	using Common.Messages;
	using Common.Scheduler;
	using Common.Utils;

	using Printing;
	using Printing.Producer;

	/// <summary>
	/// The Production Service class.
	/// </summary>
	public class EngineCompositionService : BaseCompositionService, IDisposable, IStartable
	{
		/// <summary>
		/// Channel for both receiving production requests and sending responses back to the
		/// scheduler.
		/// </summary>
		private readonly IContentProductionRabbitTopology _topology;

		/// <summary>
		/// The buffer of pending report production requests.
		/// </summary>
		private BlockingCollection<IReportProductionRequest> _productionRequests;

		/// <summary>
		/// Held so Dispose can stop message delivery before the buffer is completed.
		/// </summary>
		private IDisposable _requestsRegistration;

		private static readonly NPLog _log =
			NPLogManager.GetLogger(typeof(EngineCompositionService));

		/// <summary>
		/// Initializes a new instance of the EngineCompositionService class.
		/// </summary>
		/// <param name="producerMap">The parameter must not be null.</param>
		/// <param name="topology">
		/// The topology for communicating with the scheduler.
		/// The parameter must not be null.
		/// </param>
		public EngineCompositionService(IIndex<Type, IComposer> producerMap, IContentProductionRabbitTopology topology) : base(producerMap)
		{
			// Checked here because every response and registration goes through the topology.
			if (topology == null)
			{
				throw new ArgumentNullException("topology");
			}

			_topology = topology;
		}

		/// <summary>
		/// Stops receiving requests and completes the request buffer.
		/// </summary>
		public void Dispose()
		{
			// Registration is disposed first so no new message reaches Add after CompleteAdding.
			if (_requestsRegistration != null)
			{
				_requestsRegistration.Dispose();
			}
			// Completing adding lets each consumer's GetConsumingEnumerable drain the remaining
			// items and end, rather than block forever.
			if (_productionRequests != null)
			{
				_productionRequests.CompleteAdding();
			}
		}

		/// <summary>
		/// Start the service
		/// </summary>
		public void Start()
		{
			// NOTE: The initial concurrency implementation has 0.5 factor to estimate workloads per core.
			// If an engine is going to be scaled up and the amount of composition is high, then we should consider increasing / parametrizing that number.
			var concurrency = Math.Max(2, Environment.ProcessorCount/2);

			// Set the size of the queue to 2*c (c = concurrency). That way the queue is full of jobs enough for the consumers to complete a new one and still have some more.
			// If the queue size is fixed then the consumers cannot be increased dynamically.
			var bufferSize = concurrency*2;

			// set the producer / consumer queue for local bulking por compositions
			_productionRequests = new BlockingCollection<IReportProductionRequest>(bufferSize);

			// register for incoming production requests
			RegisterForReportRequests();

			// start processing loop
			var localBuffer = _productionRequests;
			
			// Each consumer is a LongRunning task that blocks on one composition at a time, so
			// concurrency equals parallel compositions; with 8 cores that is 4, with 1 or 2 cores
			// it is still 2.
			for (var i = 0; i < concurrency; i++)
			{
				// The buffer captured in localBuffer keeps every consumer on the collection
				// created by this Start call, even if the field is later replaced.
				Task.Factory.StartNew(() => DoConsume(localBuffer), TaskCreationOptions.LongRunning);
			}
		}

		/// <summary>
		/// Registers with RabbitMQ for receiving incoming report requests.
		/// </summary>
		public void RegisterForReportRequests()
		{
			// start this first so consumers are always started with an valid  consumable collection
			var localProductionRequests = _productionRequests;
			// The handler runs on the bus thread and Add blocks while the bounded buffer holds
			// 2*concurrency items, which throttles intake from the queue.
			_requestsRegistration = _topology.RegisterEngineForReportRequests((message, info) =>
			                                                                  {
				                                                                  // Any failure to enqueue is reported to the
				                                                                  // scheduler as an error response instead of being
				                                                                  // lost; the inner catches only log the specific
				                                                                  // reason and rethrow to this one.
				                                                                  try
				                                                                  {
					                                                                  try
					                                                                  {
						                                                                  localProductionRequests.Add(message.Body.ReportRequest);
					                                                                  }
					                                                                  catch (ObjectDisposedException)
					                                                                  {
						                                                                  _log.Debug("EngineCompositionService cannot enqueue more requests - buffer is disposed");
						                                                                  throw;
					                                                                  }
					                                                                  catch (InvalidOperationException)
					                                                                  {
						                                                                  _log.Debug("EngineCompositionService cannot enqueue more requests - buffer has been set complete for adding");
						                                                                  throw;
					                                                                  }										                  
				                                                                  }
				                                                                  catch (Exception ex)
				                                                                  {
					                                                                  // Priority is converted to a byte and Convert.ToByte
					                                                                  // throws OverflowException outside 0..255, which
					                                                                  // would escape this handler.
					                                                                  SendReportResponse(message.Body.ReportRequest, null, null, Convert.ToByte(message.Body.ReportRequest.Priority), ex);
				                                                                  }
			                                                                  });
		}

		/// <summary>
		/// Represents the longRunning consumer task
		/// </summary>
		/// <param name="localProductionRequests"></param>
		private void DoConsume(BlockingCollection<IReportProductionRequest> localProductionRequests)
		{
			// The outer catches only end this consumer; other consumers keep running.
			try
			{
				foreach (var item in localProductionRequests.GetConsumingEnumerable())
				{
					// This part will block waiting for report production to complete
					var task = Compose(item);
					try
					{
						// Blocking here keeps one composition per consumer, so the buffer bound
						// plus consumer count caps in-flight work.
						task.Wait();
					}
					catch (AggregateException ae)
					{
									  // Task.Wait wraps composition failures in
									  // AggregateException, so this is the usual failure path;
									  // each inner exception is logged before the error response
									  // is sent.
									  var incompleteRequest = item;
									  LogAggregateException(String.Format("Exception handling production request {0}. ERROR: ", incompleteRequest.RequestId), ae);
									  
									  SendReportResponse(item, null, null, Convert.ToByte(item.Priority), ae);
					}
					catch (Exception ex)
					{
						// Reached for non-aggregate failures, such as an exception thrown
						// synchronously by Compose before a task exists.
						OnCompositionError(item, ex);
					}
				}
			}
			catch (ObjectDisposedException)
			{
				_log.WarnFormat("Cannot read report production requests - report production buffer has been disposed");
			}
			catch (Exception ex)
			{
				_log.ErrorFormat("Error reading report production requests. ERROR: {0}", BuildExceptionString(ex));
			}
		}

		/// <summary>
		/// Sends a report produciton response message.
		/// </summary>
		/// <param name="request">
		/// The report request to respond for.
		/// Could be null if composition failed.
		/// </param>
		/// <param name="result">
		/// The composition result metadata.
		/// Null if something went wrong.
		/// </param>
		/// <param name="content">
		/// The assembled document's conetent.
		/// </param>
		/// <param name="priority">
		/// The priority which the scheduler set for the current request.
		/// </param>
		private void SendReportResponse(IContentNodeRequest request, CompositionMeta result, byte[] content, byte priority, Exception generationException)
		{
			// Send failures are logged and swallowed so a broken connection never stops a consumer
			// loop.
			try
			{
				var message = new ReportProductionResponseMessage
				{
					Response = new ArtifactGenerationResponse(request)
					{
						CompositionResult = result,
						Priority = priority, FileContent = content,
						GenerationException = generationException == null ? null : generationException.Message
					}
				};

				// The whole file content travels inside the response message, so message size
				// grows with document size.
				_topology.SendResponseToScheduler(new Message<ReportProductionResponseMessage>(message));
			}
			catch (Exception ex)
			{
				_log.ErrorFormat("Error while sending report response to scheduler. ERROR: {0}", BuildExceptionString(ex));
			}			
		}

		/// <summary>
		/// Each composition writes to its own temp file that the OS deletes when the stream is
		/// closed.
		/// </summary>
		protected override Stream CreateOutputStream(IReportProductionRequest reportRequest)
		{
			var tempFileName = Path.GetTempFileName();
			// DeleteOnClose means the data is only readable until the stream is disposed, so
			// AfterCompose must read it before disposal.
			return File.Create(tempFileName, 4096, FileOptions.DeleteOnClose);
		}

		protected override void AfterCompose(Stream stream, IReportProductionRequest reportRequest, CompositionMeta compositionMeta)
		{
			// Flush before rewinding so buffered writes are included in Length.
			stream.Flush();
			stream.Position = 0;
			// The whole document is loaded into memory; Convert.ToInt32 throws for files over 2
			// GB.
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
			
			SendReportResponse(reportRequest, compositionMeta, buffer, Convert.ToByte(reportRequest.Priority), null);
		}

		protected override void OnCompositionError(IReportProductionRequest reportRequest, Exception exception)
		{
			_log.DebugFormat("Exception handling production request {0}. ERROR: {1}", reportRequest.RequestId, BuildExceptionString(exception));
			SendReportResponse(reportRequest, null, null, Convert.ToByte(reportRequest.Priority), exception);
		}

		/// <summary>
		/// Flatten merges nested AggregateExceptions so each leaf exception gets its own line.
		/// </summary>
		private void LogAggregateException(string message, AggregateException ae)
		{
			var aeStringBuilder = new StringBuilder(message);
			var flatAe = ae.Flatten();
			foreach (var ex in flatAe.InnerExceptions)
			{
				aeStringBuilder.AppendLine(BuildExceptionString(ex));
			}
			_log.Warn(aeStringBuilder.ToString());
		}

		/// <summary>
		/// Only one level of inner exception is added; deeper ones appear only through the inner
		/// exception's own ToString.
		/// </summary>
		private static string BuildExceptionString(Exception ex)
		{
			var strEx = new StringBuilder(ex.Message);
			strEx.AppendFormat(". Stack trace: {0}.", ex.StackTrace);
			if (ex.InnerException != null)
			{
				strEx.AppendFormat(" Inner exception: {0}. Inner stack trace: {1}.", 
					ex.InnerException, ex.InnerException.StackTrace);
			}
			return strEx.ToString();
		}
	}
}
