using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.JaldaRex.Engine.Consumer
{
	/// <summary>
	/// Runs one content request against a single navigator, keeping the navigator's current
	/// selection state in CurrentFilters between calls so an unchanged filter is not reapplied.
	/// </summary>
	public class ContentRequestExecutor
	{
		// this is the only navigator part, at least for now
		private readonly IContentNavigator _navigator;

		public ContentRequestExecutor(IContentNavigator navigator)
		{
			if (navigator == null)
			{
				throw new ArgumentNullException();
			}

			_navigator = navigator;
			CurrentFilters = new FilterSequence((string)null);
			Responses = new List<IContentResponse>();
		}

		/// <summary>
		/// Executes a request of the engine.
		/// Pre-processing:
		/// - check engine/navigator timestamps
		/// - optimize filter application
		/// Execution:
		/// - filter
		/// - process item
		/// </summary>
		/// <param name="request"></param>
		public void Process(IContentRequest request)
		{
			// The timestamp check runs first so an outdated navigator throws before any selection
			// is changed.
			CheckRequestTimestamps(request);

			var filteringSucceeded = ApplyFilters(request);
			if (filteringSucceeded)
			{
				ProcessContent(request);
			}

			// A field-value search clears the selections and leaves its matches selected: a bookmark
			// that no request names keeps the next request from counting its filters as applied.
			if (request is FieldFiltredValuesRequest)
			{
				CurrentFilters = new FilterSequence(Guid.NewGuid().ToString("N"));
			}
		}

		public FilterSequence CurrentFilters { get; set; }

		public List<IContentResponse> Responses { get; set; }

		#region pipeline

		/// <summary>
		/// Make sure that the navigator is at least as fresh as the request (thus making sure there are no "missing" events in the navigator's list).
		/// </summary>
		/// <param name="request"></param>
		private void CheckRequestTimestamps(IContentRequest request)
		{
			var metadataRequest = request as IxroRaDocumentMetadataRequest;
			// Only metadata requests carry an expected navigator timestamp; a navigator started
			// earlier than that value cannot be used.
			if (metadataRequest != null && metadataRequest.ExpectedNavigatorTimestamp > _navigator.StartupTimestamp)
			{
				// this is to tie in with the old call pattern
				var currentException = new Exception();

				throw new NavigatorOutdatedException(currentException, "Navigator is outdated: document was loaded before the metadata reload request", request.ConnectionString);
			}
		}

		private bool ApplyFilters(IContentRequest request)
		{
			var optimalFiltersSequence = OptimalFiltersSequence(request);
			if (!optimalFiltersSequence.Any())
			{
				return true;
			}

			var appliedFilters = new List<Filter>();

			try
			{
				foreach (var filterRequest in optimalFiltersSequence)
				{
					var applyFilterRequest = filterRequest as ApplyFilterRequest;
					// A non-filter request such as clear or bookmark always runs; an
					// ApplyFilterRequest with a null Filter is skipped.
					if (applyFilterRequest == null || applyFilterRequest.Filter != null)
					{
						IFilterResponse filterResponse = null;
						filterResponse = _navigator.Filter(filterRequest);
						// An unapplied filter means no data matches, so selections already made
						// are cleared to keep CurrentFilters in step with the navigator, and an
						// empty response replaces the content.
						if (filterResponse is UnappliedFilterResponse)
						{
							if (appliedFilters.Count > 0)
							{
								_navigator.Filter(new ClearAllSelectionsRequest());
								CurrentFilters = new FilterSequence((string)null);
							}
							ReturnEmptyResponse(request);
							return false;
						}

						if (applyFilterRequest != null)
						{
							appliedFilters.Add(applyFilterRequest.Filter);
						}

						var applyBookmarkRequest = filterRequest as ApplyBookmarkRequest;
						if (applyBookmarkRequest != null)
						{
							CurrentFilters = new FilterSequence(CurrentFilters.Filters, applyBookmarkRequest.BookmarkId);
						}

						if (filterRequest is ClearAllSelectionsRequest)
						{
							CurrentFilters = new FilterSequence((string)null);
						}
					}
				}
			}
			catch (BaseNavigatorException)
			{
				throw;
			}
			catch (Exception ex)
			{
				ReturnErrorResponse(request, ex);
				_navigator.Filter(new ClearAllSelectionsRequest());
				CurrentFilters = new FilterSequence((string)null);
				return false;
			}

			// Rebuilt from only the filters actually applied, keeping the bookmark set during this
			// pass.
			this.CurrentFilters = new FilterSequence(appliedFilters, CurrentFilters.InitialBookmarkId);
			return true;
		}

		private void ProcessContent(IContentRequest request)
		{
			List<IContentResponse> processedResponses;

			try
			{
				processedResponses = new List<IContentResponse>(_navigator.Process(new[] { request }));
			}
			catch (BaseNavigatorException)
			{
				throw;
			}
			catch (Exception ex)
			{
				var aggregateException = ex as AggregateException;
				if (aggregateException != null)
				{
					// Handle rethrows the first navigator exception found among the inner ones; if
					// none is found, all are marked handled and an error response is returned.
					aggregateException.Handle(inner =>
					{
						if (inner is BaseNavigatorException)
						{
							throw inner;
						}
						return true;
					});
				}

				ReturnErrorResponse(request, ex);
				return;
			}

			// Responses is replaced only on success; on error ReturnErrorResponse has already set
			// it.
			Responses = processedResponses;
		}

		#endregion pipeline

		/// <summary>
		/// This method is in charge to create an optimal collection of ApplyFilterRequest objects.
		/// If the new filter is empty (no selected values) it will create the new Clear-Selections new request,
		/// otherwise it will extract the set of the filters grouped by their DB connection.
		/// </summary>
		/// <param name="request"> The current ContentRequest of IRequest type.</param>
		/// <returns>
		/// A sequence of IFilterRequest.
		/// </returns>
		private List<IFilterRequest> OptimalFiltersSequence(IContentRequest request)
		{
			// no request or a request with the same current filter
			if (request == null || this.CurrentFilters != null && request.Filter != null && CurrentFilters.Equals(request.Filter))
			{
				return new List<IFilterRequest>();
			}

			// The sequence always starts by clearing selections, then the bookmark, then filters,
			// so each request starts from a known state.
			var result = new List<IFilterRequest> { new ClearAllSelectionsRequest() };
			if (request.Filter != null && request.Filter.InitialBookmarkId != null)
			{
				result.Add(new ApplyBookmarkRequest(request.Filter.InitialBookmarkId));
			}

			if (request.Filter == null || !request.Filter.Filters.Any())
			{
				// empty filter sequence
				return result;
			}

			foreach (var filter in request.Filter.Filters)
			{
				var filters = filter.GroupedByConnId();

				// Of each filter's per-connection groups, only the one with a field on this
				// request's connection is applied; filters with no such group are dropped.
				var optimalFilter = filters.Find(f => f.Fields.Any(ff => ff.QvDataConnectionId == request.ConnectionId));

				if (optimalFilter != null && optimalFilter.Fields != null && optimalFilter.Fields.Count > 0)
				{
					result.Add(new ApplyFilterRequest { Filter = optimalFilter });
				}
			}
			return result;
		}

		private void ReturnErrorResponse(IContentRequest request, Exception ex)
		{
			var exception = new Exception(ex.Message ?? "exception during content resolution");

			IContentResponse result;

			var contentNodeRequest = request as IContentNodeRequest;
			if (contentNodeRequest != null)
			{
				result = new FailureContentNodeResponse(contentNodeRequest, exception) { ShouldRetry = false };
			}
			else
			{
				result = new FailureContentResponse(request, exception) { ShouldRetry = false };
			}

			result.Performance = new RequestPerformance { ProcessingTime = 0, StatsCorrelationId = request.StatsCorrelationId };
			result.Priority = request.Priority;

			// this is to have all the wanted chunks information back to the Engine
			result.ResponseMetadata = request.ResponseMetadata;
			// Failure responses are marked not to retry, and any earlier responses are replaced by
			// this single one.
			this.Responses = new List<IContentResponse>(1) { result };
		}

		private void ReturnEmptyResponse(IContentRequest request)
		{
			var contentNodeRequest = request as IContentNodeRequest;
			if (contentNodeRequest == null)
			{
				// for the moment we don;t handle (all?) other IContentResults, just treat the exception
				this.ReturnErrorResponse(request, new Exception("No content for this filter"));
				return;
			}

			IContentResponse result;

			// Both strategies currently yield the same empty node response.
			switch (contentNodeRequest.EmptyStrategy)
			{
				case ContentNodeEmptyStrategy.Skip:
					result = new EmptyContentNodeResponse(contentNodeRequest) { TransformationId = contentNodeRequest.TransformationId };
					break;

				case ContentNodeEmptyStrategy.Keep:
				default:
					result = new EmptyContentNodeResponse(contentNodeRequest) { TransformationId = contentNodeRequest.TransformationId };
					break;
			}

			result.Performance = new RequestPerformance { ProcessingTime = 0, StatsCorrelationId = request.StatsCorrelationId };
			result.Priority = request.Priority;

			// this is to have all the wanted chunks information back to the Engine
			result.ResponseMetadata = request.ResponseMetadata;
			this.Responses = new List<IContentResponse>(1) { result };
		}
	}
}
