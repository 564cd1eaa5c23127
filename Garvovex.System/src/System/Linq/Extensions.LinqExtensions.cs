using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace System.Linq
{
	public static class LinqExtensions
	{
		/// <summary>
		/// Only creates a new array if necessary
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="this"></param>
		/// <returns></returns>
		public static TSource[] AsArray<TSource>(this IEnumerable<TSource> @this)
		{
			return @this as TSource[]
				?? @this?.ToArray();
		}

		/// <summary>
		/// Somewhat of a Generic Reduce that doesn't require for the result to be the same type as the aggregate source
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static IEnumerable<TSource> AggregateSelect<TSource>(this IEnumerable<TSource> @this, Func<TSource, TSource, TSource> aggregate, Func<TSource, bool> selectWhen)
			where TSource : class
		{
			// Holds the running combination while no selected value has been emitted;
			// hasAggregated rather than null marks whether it is in use.
			var aggregated = default(TSource);
			var hasAggregated = false;

			using (var enumerator = @this.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var current = enumerator.Current;

					if (!hasAggregated)
					{
						// An element the predicate selects on its own is passed through without
						// starting a combination.
						if (selectWhen(current))
						{
							yield return current;
							continue;
						}
						else
						{
							aggregated = current;
							hasAggregated = true;
						}
					}
					else
					{
						// Each new element folds into the pending value; once the combination is
						// selected it is emitted and folding starts fresh from the next element.
						var combined = aggregate(aggregated, current);

						if (selectWhen(combined))
						{
							hasAggregated = false;
							yield return combined;
							continue;
						}
						else
							aggregated = combined;
					}
				}
			}

			// A pending combination the predicate never selected is still emitted at the end, so
			// no element is lost.
			if (hasAggregated)
				yield return aggregated;
		}
		/// <summary>
		/// Somewhat of a Generic Reduce that doesn't require for the result to be the same type as the aggregate source
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static ParallelQuery<TSource> AggregateSelect<TSource>(this ParallelQuery<TSource> @this, Func<TSource, TSource, TSource> aggregate, Func<TSource, bool> selectWhen)
			where TSource : class
		{
			// Runs the sequential version, so the fold keeps source order, and only the output is
			// parallel again.
			return @this.AsEnumerable()
						.AggregateSelect(aggregate, selectWhen)
						.AsParallel();
		}

		/// <summary>
		/// Splits "this" in chunks of the size specified by chunkElementCount.
		/// Each chunk is of type TSource[]
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static IEnumerable<TSource[]> Chunkenize<TSource>(this IEnumerable<TSource> @this, int chunkElementCount)
		{
			var chunk = default(TSource[]);
			var countInChunk = 0;

			// Checked before the first chunk is allocated; the check itself waits until
			// enumeration starts because this is an iterator.
			if (chunkElementCount <= 0)
				throw new ArgumentOutOfRangeException(nameof(chunkElementCount));

			chunk = new TSource[chunkElementCount];

			using (var enumerator = @this.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var current = enumerator.Current;

					chunk[countInChunk++] = current;

					if (countInChunk == chunkElementCount)
					{
						// A fresh array is made for the next chunk, so a chunk the caller already
						// has is never overwritten.
						var newChunk = chunk;

						chunk = new TSource[chunkElementCount];
						countInChunk = 0;

						yield return newChunk;
					}
				}
			}

			// The last short chunk is trimmed to its real length; 7 elements with size 3 give
			// chunks of 3, 3 and 1. An empty source yields no chunks.
			if (countInChunk != 0)
			{
				Array.Resize(ref chunk, countInChunk);

				yield return chunk;
			}
		}
		/// <summary>
		/// Splits "this" in chunks of the size specified by chunkElementCount.
		/// Each chunk is of type TSource[]
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static ParallelQuery<TSource[]> Chunkenize<TSource>(this ParallelQuery<TSource> @this, int chunkElementCount)
		{
			// Chunking runs in order on the sequential path; only the chunks are handed back as a
			// parallel query.
			return @this.AsEnumerable()
						.Chunkenize(chunkElementCount)
						.AsParallel();
		}

		/// <summary>
		/// Calls 'Dispose()' on all elements of the collection
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static void DisposeSource<TSource>(this ICollection<TSource> @this)
			where TSource : IDisposable
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			// An element that throws from Dispose stops the loop, and later elements are left
			// undisposed.
			foreach (var item in @this)
				item.Dispose();
		}
		/// <summary>
		/// Calls selector() and then disposes of the element from the source collection, thus ensuring that once the iteration is complete the source collection is fully disposed.
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static IEnumerable<TResult> SelectAndDisposeSource<TSource, TResult>(this IEnumerable<TSource> @this, Func<TSource, TResult> selector, bool disposeAllSourceElements = true)
				where TSource : IDisposable
		{
			// Lazy path: each item is disposed right after its selector runs, but only the items
			// the caller actually enumerates are disposed.
			if (disposeAllSourceElements == false)
				return @this
							.Select(s =>
							{
								using (s)
									return selector(s);
							});
			else
			{
				var results = new List<TResult>();
				var exceptions = new List<Exception>();

				// This branch enumerates the whole source right away, not lazily, so every item is
				// disposed before the method returns.
				foreach (var item in @this)
				{
					try
					{
						// After the first failure the selector is skipped and the item is only
						// disposed, so every element is still disposed even though no more results
						// are produced.
						if (exceptions.Count == 0) // the iteration has already blown up, don't invoke the aggregation func...we are just disposing from here on
							using (item)
								results.Add(selector(item));
						else
							item.Dispose();
					}
					catch (Exception ex)
					{
						exceptions.Add(ex);
					}
				}

				// A single failure is rethrown as it is; several are wrapped so none is lost.
				// Results are returned only when nothing failed.
				switch (exceptions.Count)
				{
					case 0:
						return results;

					case 1:
						// throw with the stored exception resets its stack trace to this line.
						throw exceptions[0];

					default:
						throw new AggregateException(exceptions);
				}
			}
		}
		/// <summary>
		/// Filters a sequence of values based on a predicate, and disposes of any element that doesn't meet the criteria specified.
		/// 
		/// NOTE: THE PREDICATE MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...IF THE PREDICATE THROWS EXCEPTIONS THEN DISPOSAL MAY OCCUR INCONSISTENTLY
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static IEnumerable<TSource> WhereAndDisposeSource<TSource>(this IEnumerable<TSource> @this, Func<TSource, bool> predicate, bool disposeAllSourceElements = true)
				where TSource : IDisposable
		{
			// Lazy path: rejected items are disposed during enumeration, kept items are not, and
			// items never reached are not disposed at all.
			if (disposeAllSourceElements == false)
				return @this
							.Where(s =>
							{
								try
								{
									var result = predicate(s);

									if (result != false)
										return true;
									else
									{
										s.Dispose();

										return false;
									}
								}
								catch
								{
									// An item whose predicate threw is disposed before the
									// exception goes on, so the failure does not leave it alive.
									s.Dispose();

									throw;
								}
							});
			else
			{
				// Eager path: Aggregate walks the whole source at once; the accumulator carries
				// the kept list plus the first exception.
				var result = @this.Aggregate(new ResultsAndIterationException<List<TSource>, Exception>(new List<TSource>(), null), (ri, s) =>
															{
																// Once a predicate has failed, every later item is
																// disposed without being tested, so the whole source
																// ends up disposed.
																if (ri.exception != null)
																{
																	s.Dispose();

																	return ri;
																}

																var isMatch = default(bool);

																try { isMatch = predicate(s); }
																catch (Exception ex) { s.Dispose(); return new ResultsAndIterationException<List<TSource>, Exception>(ri.results, ex); }

																// Items that match are kept and not disposed;
																// ownership of them passes to the caller.
																if (isMatch == true)
																	ri.results.Add(s);
																else
																	s.Dispose();

																return ri;
															});

				// The exception is thrown only after the source has been fully walked and
				// disposed.
				if (result.exception != null)
					result.exception.Rethrow();

				return result.results;
			}
		}

		/// <summary>
		/// Enables lambda recursion
		/// </summary>
		private static Func<TSource, TResult> Y<TSource, TResult>(Func<Func<TSource, TResult>, Func<TSource, TResult>> f)
		{
			// the algebraic tail call equation!
			// for wider understanding see https://en.wikipedia.org/wiki/Fixed_point_combinator

			Func<TSource, TResult> recurse = null;

			// recurse is read when the lambda is called, not when it is made, so f receives a
			// function that refers back to its own result.
			recurse = f(item => recurse(item));

			return recurse;
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this IEnumerable<TSource> @this, Func<Func<IEnumerable<TSource>, IEnumerable<TResult>>, Func<IEnumerable<TSource>, IEnumerable<TResult>>> combinator)
		{
			var traverse = Y(combinator);

			// A null source becomes empty before the recursive function sees it.
			return traverse(@this.ToEnumerable());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource[] @this, Func<Func<IEnumerable<TSource>, IEnumerable<TResult>>, Func<IEnumerable<TSource>, IEnumerable<TResult>>> combinator)
		{
			var traverse = Y(combinator);

			return traverse(@this.ToEnumerable());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static ParallelQuery<TResult> Y<TSource, TResult>(this ParallelQuery<TSource> @this, Func<Func<ParallelQuery<TSource>, ParallelQuery<TResult>>, Func<ParallelQuery<TSource>, ParallelQuery<TResult>>> combinator)
		{
			var traverse = Y(combinator);

			return traverse(@this.ToEnumerable());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this IEnumerable<TSource> @this, Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> combinator)
		{
			var traverse = Y(combinator);

			// Each root is expanded on its own and the expansions are concatenated in root order.
			return @this.ToEnumerable()
						.SelectMany(traverse);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this TSource[] @this, Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> combinator)
		{
			return @this.ToEnumerable()
						.Y(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static ParallelQuery<TSource> Y<TSource>(this ParallelQuery<TSource> @this, Func<Func<TSource, ParallelQuery<TSource>>, Func<TSource, ParallelQuery<TSource>>> combinator)
		{
			var traverse = Y(combinator);

			return @this.ToEnumerable()
						.SelectMany(traverse);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this IEnumerable<TSource> @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			#region Unwrap LEF's combinator

			// Builds the recursive step: each element comes before its descendants, so the walk is
			// depth-first pre-order.
			Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> leafToBreaksAndLeafs =
							func =>
							{
								// ContinueWith calls the combinator only when this element's
								// children are first reached, so a caller that stops early never
								// expands deeper levels.
								return elem => elem.ToEnumerable() // yield the leaf first...
														.ContinueWith(() => combinator(elem) // ...then expand it into a collection of leaf-leafs
																				.NotNull()
																				.SelectMany(func) // recurse on the child-leaf allowing the combinator expansion function to be called on each child-leaf
																				.NotNull());
							};

			#endregion

			// Null roots are dropped here, and null children are dropped inside the step, so the
			// combinator never receives null.
			return @this.NotNull()
						.Y(leafToBreaksAndLeafs);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static ParallelQuery<TSource> Y<TSource>(this ParallelQuery<TSource> @this, Func<TSource, ParallelQuery<TSource>> combinator)
		{
			#region Unwrap LEF's combinator

			Func<Func<TSource, ParallelQuery<TSource>>, Func<TSource, ParallelQuery<TSource>>> leafToBreaksAndLeafs =
						func =>
						{
							// Concat calls the combinator while the query is built, not lazily as
							// in the sequential version, so the whole tree is expanded before any
							// result is read.
							return elem => elem.ToParallelQuery() // yield the leaf first...
													.Concat(combinator(elem) // ...then expand it into a collection of leaf-leafs
																.NotNull()
																.SelectMany(func) // recurse on the child-leaf allowing the combinator expansion function to be called on each child-leaf
																.NotNull());
						};

			#endregion

			return @this.NotNull()
						.Y(leafToBreaksAndLeafs);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this TSource @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			return @this.NotNull()
						.Y(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this TSource[] @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			return @this.NotNull()
						.Y(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}()
		/// 
		/// NOTE: THE LAMBDA FUNCTION MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...UNEXPECTED RESULTS MAY OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this IEnumerable<TSource?> @this, Func<TSource, IEnumerable<TSource?>> combinator)
				where TSource : struct
		{
			// Null roots and null children are removed so the recursion works on the plain value
			// type.
			return @this.NotNull().Y(elem => combinator(elem).NotNull());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}()
		/// 
		/// NOTE: THE LAMBDA FUNCTION MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...UNEXPECTED RESULTS MAY OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static ParallelQuery<TSource> Y<TSource>(this ParallelQuery<TSource?> @this, Func<TSource, ParallelQuery<TSource?>> combinator)
			where TSource : struct
		{
			return @this.NotNull().Y(elem => combinator(elem).NotNull());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}()
		/// 
		/// NOTE: THE LAMBDA FUNCTION MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...UNEXPECTED RESULTS MAY OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this TSource? @this, Func<TSource, IEnumerable<TSource?>> combinator)
			where TSource : struct
		{
			return @this.ToEnumerable().Y(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}()
		/// 
		/// NOTE: THE LAMBDA FUNCTION MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...UNEXPECTED RESULTS MAY OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> Y<TSource>(this TSource?[] @this, Func<TSource, IEnumerable<TSource?>> combinator)
			where TSource : struct
		{
			return @this.ToEnumerable().Y(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// Performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this IEnumerable<TSource> @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			// Each level is cached so its elements are read once: once to yield them, and again to
			// expand their children.
			return @this.NotNull().Y<TSource, TSource>(func => elems =>
											{
												// this will force each item yielded to be cached once its read...
												var cached = elems.AsCachingEnumerable();

												// ...recursion will then re-use the cache instead of rewalking entire enumerables
												return cached.ContinueWith(() => cached.SelectMany(elem => func(combinator(elem).NotNull()).NotNull()));
											});
		}
		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// Performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static ParallelQuery<TSource> LazyY<TSource>(this ParallelQuery<TSource> @this, Func<TSource, ParallelQuery<TSource>> combinator)
		{
			return @this.NotNull().Y<TSource, TSource>(func => elems =>
											{
												// this will force each item yielded to be cached once its read...
												var cached = ((IEnumerable<TSource>)elems.AsCachingEnumerable(true)).AsParallel();

												// ...recursion will then re-use the cache instead of rewalking entire enumerables
												return cached.Concat(cached.SelectMany(elem => func(combinator(elem).NotNull()).NotNull()));
											});
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// Performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this TSource @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			return @this.NotNull()
						.LazyY(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// Performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this TSource[] @this, Func<TSource, IEnumerable<TSource>> combinator)
		{
			return @this.NotNull()
						.LazyY(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}().
		/// Also performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this IEnumerable<TSource?> @this, Func<TSource, IEnumerable<TSource?>> combinator)
				where TSource : struct
		{
			return @this.NotNull().LazyY(elem => combinator(elem).NotNull());
		}
		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}().
		/// Also performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static ParallelQuery<TSource> LazyY<TSource>(this ParallelQuery<TSource?> @this, Func<TSource, ParallelQuery<TSource?>> combinator)
				where TSource : struct
		{
			return @this.NotNull().LazyY(elem => combinator(elem).NotNull());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}().
		/// Also performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this TSource? @this, Func<TSource, IEnumerable<TSource?>> combinator)
				where TSource : struct
		{
			return @this.ToEnumerable().LazyY(combinator);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null is equivilent to return Enumerable.Empty{ item-type}().
		/// Also performs lazy evaluation, i.e. each item will be cached from the result of the combinator once read
		/// </summary>
		public static IEnumerable<TSource> LazyY<TSource>(this TSource?[] @this, Func<TSource, IEnumerable<TSource?>> combinator)
				where TSource : struct
		{
			return @this.ToEnumerable().LazyY(combinator);
		}

		/// <summary>
		/// Calls "transform" once for each item yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this IEnumerable<TSource> @this, Func<TSource, IEnumerable<TSource>> combinator, Func<TSource, TResult> transform)
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Calls "transform" once for each item yielded from the Y() combinator
		/// </summary>
		public static ParallelQuery<TResult> Y<TSource, TResult>(this ParallelQuery<TSource> @this, Func<TSource, ParallelQuery<TSource>> combinator, Func<TSource, TResult> transform)
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Calls "transform" once for each item yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource @this, Func<TSource, IEnumerable<TSource>> combinator, Func<TSource, TResult> transform)
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Calls "transform" once for each item yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource[] @this, Func<TSource, IEnumerable<TSource>> combinator, Func<TSource, TResult> transform)
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null/default is equivilent to return Enumerable.Empty{ item-type}().
		/// Calls "transform" once for each item (except null) yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this IEnumerable<TSource?> @this, Func<TSource, IEnumerable<TSource?>> combinator, Func<TSource, TResult> transform)
				where TSource : struct
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null/default is equivilent to return Enumerable.Empty{ item-type}().
		/// Calls "transform" once for each item (except null) yielded from the Y() combinator
		/// </summary>
		public static ParallelQuery<TResult> Y<TSource, TResult>(this ParallelQuery<TSource?> @this, Func<TSource, ParallelQuery<TSource?>> combinator, Func<TSource, TResult> transform)
				where TSource : struct
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null/default is equivilent to return Enumerable.Empty{ item-type}().
		/// Calls "transform" once for each item (except null) yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource? @this, Func<TSource, IEnumerable<TSource?>> combinator, Func<TSource, TResult> transform)
				where TSource : struct
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break.
		/// null values are not allowed as a result of this combinator because there is no lost memory in this function to keep track of tail stopping regarding null values.
		/// e.g. return null/default is equivilent to return Enumerable.Empty{ item-type}().
		/// Calls "transform" once for each item (except null) yielded from the Y() combinator
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource?[] @this, Func<TSource, IEnumerable<TSource?>> combinator, Func<TSource, TResult> transform)
				where TSource : struct
		{
			return @this.Y(combinator)
						.Select(transform);
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this TSource @this)
		{
			// Returns one element, or none when the value is null.
			return @this.ToEnumerable();
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this IEnumerable<TSource> @this)
		{
			// A null sequence gives an empty result, and null elements are dropped.
			return @this.ToEnumerable()
						.Where(e => e != null);
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this TSource[] @this)
		{
			return @this.ToEnumerable()
						.Where(e => e != null);
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static ParallelQuery<TSource> NotNull<TSource>(this ParallelQuery<TSource> @this)
		{
			return @this.ToEnumerable()
						.Where(e => e != null);
		}

		/// <summary>
		/// Returns {this} as an enumerable of the underlying TSource type of {this}, excludes null values
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this TSource? @this)
				where TSource : struct
		{
			// An empty nullable gives an empty sequence, not a default value.
			if (@this.HasValue)
				yield return @this.Value;
		}
		/// <summary>
		/// Returns {this} as an enumerable of the underlying TSource type of {this}, excludes null values
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this IEnumerable<TSource?> @this)
				where TSource : struct
		{
			return @this.ToEnumerable()
						.Where(e => e != null)
						.Select(e => e.Value);
		}

		/// <summary>
		/// Returns {this} as an enumerable of the underlying TSource type of {this}, excludes null values
		/// </summary>
		public static IEnumerable<TSource> NotNull<TSource>(this TSource?[] @this)
				where TSource : struct
		{
			return @this.ToEnumerable()
						.Where(e => e != null)
						.Select(e => e.Value);
		}

		/// <summary>
		/// Returns {this} as an enumerable of the underlying TSource type of {this}, excludes null values
		/// </summary>
		public static ParallelQuery<TSource> NotNull<TSource>(this ParallelQuery<TSource?> @this)
				where TSource : struct
		{
			return @this.ToEnumerable()
						.Where(e => e != null)
						.Select(e => e.Value);
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this IEnumerable<TSource> @this, Func<TSource, TResult> selector)
		{
			// Nulls are filtered both before and after the selector, so it never sees a null and
			// null results are dropped.
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this IEnumerable<TSource> @this, Func<TSource, TResult?> selector)
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource[] @this, Func<TSource, TResult> selector)
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource[] @this, Func<TSource, TResult?> selector)
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static ParallelQuery<TResult> NotNull<TSource, TResult>(this ParallelQuery<TSource> @this, Func<TSource, TResult> selector)
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static ParallelQuery<TResult> NotNull<TSource, TResult>(this ParallelQuery<TSource> @this, Func<TSource, TResult?> selector)
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource? @this, Func<TSource, TResult> selector)
				where TSource : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource? @this, Func<TSource, TResult?> selector)
				where TSource : struct
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this IEnumerable<TSource?> @this, Func<TSource, TResult> selector)
				where TSource : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this IEnumerable<TSource?> @this, Func<TSource, TResult?> selector)
				where TSource : struct
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource?[] @this, Func<TSource, TResult> selector)
				where TSource : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static IEnumerable<TResult> NotNull<TSource, TResult>(this TSource?[] @this, Func<TSource, TResult?> selector)
				where TSource : struct
				where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Applies a selector to {this} if {this} is not null
		/// </summary>
		public static ParallelQuery<TResult> NotNull<TSource, TResult>(this ParallelQuery<TSource?> @this, Func<TSource, TResult> selector)
					where TSource : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}
		/// <summary>
		/// Applies a selector to {this} if {this} is not null, excluding result-values that are null
		/// </summary>
		public static ParallelQuery<TResult> NotNull<TSource, TResult>(this ParallelQuery<TSource?> @this, Func<TSource, TResult?> selector)
					where TSource : struct
					where TResult : struct
		{
			return @this.NotNull()
						.Select(selector)
						.NotNull();
		}

		/// <summary>
		/// Unlike ToEnumerable, always yields its value even when it is null; ZipManyIterator
		/// relies on this to keep null cells in place.
		/// </summary>
		private static IEnumerable<TSource> ToSimpleEnumerable<TSource>(this TSource @this)
		{
			yield return @this;
		}
		/// <summary>
		/// Returns {this} as a simple IEnumerable
		/// </summary>
		public static IEnumerable<TSource> ToEnumerable<TSource>(this TSource @this)
		{
			// A null value gives an empty sequence; the check is deferred until enumeration
			// because this is an iterator.
			if (@this != null)
				yield return @this;
		}

		/// <summary>
		/// Returns {this} as an IEnumerable, returning an empty collection if {this} is null
		/// </summary>
		public static IEnumerable<TSource> ToEnumerable<TSource>(this IEnumerable<TSource> @this)
		{
			return @this
					?? Enumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as an IEnumerable, returning an empty collection if {this} is null
		/// </summary>
		public static IEnumerable<TSource> ToEnumerable<TSource>(this TSource[] @this)
		{
			return @this
					as IEnumerable<TSource>
					?? Enumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as an IEnumerable, returning an empty collection if {this} is null
		/// </summary>
		public static IEnumerable<object> ToEnumerable(this IEnumerable @this)
		{
			// OfType<object> drops null elements from an untyped sequence.
			return (@this != null)
					? @this.OfType<object>()
					: Enumerable.Empty<object>();
		}

		/// <summary>
		/// Returns {this}, returning an empty collection if {this} is null
		/// </summary>
		public static ParallelQuery<TSource> ToEnumerable<TSource>(this ParallelQuery<TSource> @this)
		{
			return @this
					?? ParallelEnumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as a ParallelQuery
		/// </summary>
		public static ParallelQuery<TSource> ToParallelQuery<TSource>(this TSource @this)
		{
			// A count of 0 for null gives an empty query rather than a one-element query holding
			// null.
			return ParallelEnumerable.Repeat(@this, (@this != null) ? 1 : 0);
		}

		/// <summary>
		/// Returns {this} as a ParallelQuery, returning an empty collection if {this} is null
		/// </summary>
		public static ParallelQuery<TSource> ToParallelQuery<TSource>(this IEnumerable<TSource> @this)
		{
			return (@this != null)
					? @this.AsParallel()
					: ParallelEnumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as a ParallelQuery, returning an empty collection if {this} is null
		/// </summary>
		public static ParallelQuery<TSource> ToParallelQuery<TSource>(this TSource[] @this)
		{
			return (@this != null)
					? ((IEnumerable<TSource>)@this).AsParallel()
					: ParallelEnumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as a ParallelQuery, returning an empty collection if {this} is null
		/// </summary>
		public static ParallelQuery<TSource> ToParallelQuery<TSource>(this ParallelQuery<TSource> @this)
		{
			return @this
					?? ParallelEnumerable.Empty<TSource>();
		}

		[Obsolete]
		public static IEnumerable<T> Cached<T>(this IEnumerable<T> source, bool preCache = false)
		{
			// Sequences that are already materialized, or already wrapped, are returned as they
			// are so they are not cached twice.
			if (source is T[] || source is ICollection<T> || source is IReadOnlyCollection<T> || source is CachedEnumerable<T>)
				return source;
			else
				return new CachedEnumerable<T>(source, preCache);
		}

		/// <summary>
		/// Null throws instead of yielding empty; collections pass through as they are, anything
		/// else is cached lazily, so every enumerator of the result shares one source pass.
		/// </summary>
		public static IReadOnlyCollection<T> AsCachingEnumerable<T>(this IEnumerable<T> source, bool preCache = false)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			else if (source is IReadOnlyCollection<T>)
				return (IReadOnlyCollection<T>)source;
			else if (source is ICollection<T>)
				return new WrappingReadonlyCollection<T>((ICollection<T>)source);
			else
				return new CachingReadOnlyCollection<T>(source, preCache);
		}

		#region Utility extensions: targeted to extend IEnumerable<T>
		/// <summary>
		/// Adapts an ICollection so it can be returned as an IReadOnlyCollection without copying;
		/// Count and enumeration go straight to the wrapped collection.
		/// </summary>
		private class WrappingReadonlyCollection<T> : IReadOnlyCollection<T>
		{
			private readonly ICollection<T> _collection;

			public WrappingReadonlyCollection(ICollection<T> collection)
			{
				_collection = collection;
			}

			public int Count
			{
				get { return _collection.Count; }
			}

			public IEnumerator<T> GetEnumerator()
			{
				return _collection.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return _collection.GetEnumerator();
			}
		}

		/// <summary>
		/// Read-only view over a source that is enumerated at most once; elements are stored in
		/// order as they are first read, and every enumerator replays them from the list before
		/// pulling more.
		/// </summary>
		public class CachingReadOnlyCollection<T> : IReadOnlyCollection<T>
		{
			private readonly IEnumerable<T> _enumerable;
			private IEnumerator<T> _enumerator;

			private readonly List<T> _elements = new List<T>();
			private bool _fullyCached;

			public CachingReadOnlyCollection(IEnumerable<T> enumerable, bool preCache)
			{
				_enumerable = enumerable;

				// Without preCache nothing of the source is touched until an element or Count is
				// asked for.
				if (!preCache)
					return;

				// With preCache the first element is pulled right away, so the source starts
				// executing at construction instead of on first read.
				_enumerator = _enumerable.GetEnumerator();

				MoveNext(0, out T newElement);
			}

			private bool MoveNext(int index, out T newElement)
			{
				// All cache reads and growth go through this lock, which lets many enumerators
				// share one underlying enumerator and one list.
				lock (_elements) // this lock ensures no multiple enumerators in CachedEnumerable
				{
					var count = _elements.Count;

					if (index < count)
					{
						newElement = _elements[index];

						return true;
					}
					else if (_fullyCached)
					{
						newElement = default(T);

						return false;
					}
					else
					{
						if (_enumerator == null)
							_enumerator = _enumerable.GetEnumerator();

						// Pulling from the source happens inside the lock, so concurrent readers
						// never advance the shared enumerator at the same time and each pulled
						// element is appended exactly once, in source order.
						while (_enumerator.MoveNext())
						{
							var current = _enumerator.Current;

							_elements.Add(current);

							// count is the number of cached elements before this append; the
							// element just added sits at position count, so it is returned once
							// count reaches index and count then moves past it.
							if (count++ >= index) // ++ is ok because we know we enumerated enough to possibly grow the count
							{
								newElement = current;

								return true;
							}
						}
					}

					// Reached only when the source ran dry, so the cache now holds every element;
					// a later index past the end returns false here without touching the
					// enumerator again.
					_fullyCached = true;

					newElement = default(T);

					return false;
				}
			}

			public int Count
			{
				get
				{
					if (_fullyCached)
						return _elements.Count;

					// Asking for int.MaxValue drives the source to its end, so reading Count fully
					// enumerates an infinite source forever.
					MoveNext(int.MaxValue, out T element);

					return _elements.Count;
				}
			}

			public IReadOnlyCollection<T> Cache
			{
				get { return this; }
			}

			private IEnumerator<T> GenerateEnumerator()
			{
				// Double-checked creation: the first test avoids the lock in the common case and
				// the second stops two threads from each creating an underlying enumerator.
				if (_enumerator == null)
					lock (_elements)
						if (_enumerator == null)
							_enumerator = _enumerable.GetEnumerator();

				var index = 0;

				T current;

				while (MoveNext(index++, out current))
					yield return current;
			}

			public IEnumerator<T> GetEnumerator()
			{
				// Once fully cached, the list's own enumerator is handed out; if the list is
				// enumerated while another reader is still appending, List throws, but appending
				// has stopped by then.
				return (_fullyCached == true)
						? _elements.GetEnumerator()
						: GenerateEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		[Obsolete]
		private class CachedEnumerable<T> : IEnumerable<T>
		{
			private readonly IEnumerable<T> _enumerable;
			private readonly List<T> _elements = new List<T>();

			private IEnumerator<T> _enumerator;

			public CachedEnumerable(IEnumerable<T> enumerable, bool preCache)
			{
				_enumerable = enumerable;

				// Any() reads the first element, which starts the source and puts that element in
				// the cache.
				if (preCache)
					((IEnumerable<T>)this).Any();
			}

			/// <summary>
			/// The finalizer is where the shared source enumerator is released; the Enumerator's
			/// Dispose does not release it.
			/// </summary>
			~CachedEnumerable()
			{
				if (_enumerator != null)
					_enumerator.Dispose();
			}

			private bool MoveNext(int index, out T newElement)
			{
				// Locks on the instance, the same object GetEnumerator locks on, so creation of
				// the enumerator and reads of the cache never overlap.
				lock (this) // this lock ensures no multiple enumerators in CachedEnumerable
				{
					if (index < _elements.Count)
					{
						newElement = _elements[index];

						return true;
					}
					else
						while (_enumerator.MoveNext())
						{
							var current = _enumerator.Current;

							_elements.Add(current);

							// Each appended element raises Count by one, so this becomes true on
							// the element at position index, or never if the source ends first.
							if (index < _elements.Count)
							{
								newElement = current;

								return true;
							}
						}
				}

				newElement = default(T);

				return false;
			}

			public IEnumerator<T> GetEnumerator()
			{
				// After the first call the shared enumerator exists and every new Enumerator
				// replays from the cache instead of restarting the source.
				if (_enumerator != null)
					return new Enumerator(this);

				lock (this) // get next / last element can occur in a thread-concurrent environment, upon what it determines to be "cache time", thus the null check must be protected and the cache cannot swap during the read
					if (_enumerator == null)
						_enumerator = _enumerable.GetEnumerator();

				return new Enumerator(this);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			private class Enumerator : IEnumerator<T>
			{
				private readonly CachedEnumerable<T> _cachedEnumerable;
				private T _current;
				private int _index = -1;

				public Enumerator(CachedEnumerable<T> cachedEnumerable)
				{
					_cachedEnumerable = cachedEnumerable;
				}

				public void Dispose()
				{
					// nothing to do, underlying IEnumerator is wrapped as CachedEnumerable which provides early teardown
				}

				public bool MoveNext()
				{
					// Index is advanced before the read, so the first MoveNext asks for position
					// 0.
					return _cachedEnumerable.MoveNext(_index = _index + 1, out _current);
				}

				public void Reset()
				{
					// Reset only rewinds the index; cached elements stay and are replayed.
					_index = -1;
				}

				public T Current
				{
					get { return _current; }
				}

				object IEnumerator.Current
				{
					get { return this.Current; }
				}
			}
		}
		#endregion

		/// <summary>
		/// Splits IEnumerable by the element specifed
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="chars"></param>
		/// <param name="splitBy"></param>
		/// <returns></returns>
		public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> chars, T splitBy)
		{
			var toSkip = 0;
			var remaining = chars;

			// Any() and Count() each re-enumerate from the start, so a source whose enumeration
			// has side effects or costs much runs many times.
			while (remaining.Any())
			{
				// section is lazy; it is evaluated again from the current remaining each time the
				// caller reads it.
				var section = remaining.TakeWhile(c => !object.Equals(c, splitBy));
				// The +1 steps over the separator; for a,b,|,c with | as separator, the first pass
				// skips 3 and the second reaches 5.
				toSkip = toSkip + section.Count() + 1;
				remaining = chars.Skip(toSkip);

				yield return section;
			}
		}

		/// <summary>
		/// Converts a StringDictionary to an IDictionary[string, string]
		/// </summary>
		/// <param name="dictionary"></param>
		/// <returns></returns>
		public static IDictionary<string, string> ToDictionary(this StringDictionary dictionary)
		{
			// A StringDictionary keeps keys in lower case, so the result has lower-case keys.
			return dictionary.Keys.OfType<string>()
					.ToDictionary(a => a, a => dictionary[a]);
		}

		#region Continuation Extensions
		/// <summary>
		/// Continues an IEnumerable with a single element
		/// </summary>
		public static IEnumerable<TSource> ContinueWith<TSource>(this IEnumerable<TSource> @this, TSource nextElement)
		{
			foreach (var item in @this)
				yield return item;

			yield return nextElement;
		}

		/// <summary>
		/// Continues an IEnumerable with another Enumerable of the same type
		/// </summary>
		public static IEnumerable<TSource> ContinueWith<TSource>(this IEnumerable<TSource> @this, Func<IEnumerable<TSource>> getNextEnumerable)
		{
			foreach (var item in @this)
				yield return item;

			// The next sequence is asked for only when the first one is used up, and a null result
			// counts as empty.
			foreach (var item in getNextEnumerable().N())
				yield return item;
		}
		#endregion

		#region LinqExtensions, because those aren't supported on IEnumerable
		/// <summary>
		/// Calls traverse once for each hierarchy break in this, where each leaf subsets eachother for each break and no 
		/// </summary>
		/// <remarks>
		/// The intent of the method is for it to be used with a selector function (as the lambda) to define the break expressed as a TResult and JUST ONE traverse, note no body!
		/// When such behavior is desired, the Y fixed point combinator operation works very best as the AST optimizes so that no intermediary enumerables exist
		/// 
		/// http://stackoverflow.com/questions/3346484/anonymous-recursion-in-f
		/// </remarks>
		private static IEnumerable<TResult> IYT<TSource, TResult>(this IEnumerable<TSource> @this, Func<Func<IEnumerable<TSource>, IEnumerable<TResult>>, Func<IEnumerable<TSource>, IEnumerable<TResult>>> combinator)
		{
			var traverse = Y(combinator);

			return traverse(@this.N());
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this IEnumerable<TSource> @this, Func<TSource, IEnumerable<TSource>> leafSelector, Transform<TSource, TResult> transform)
		{
			// Each root is paired with a default parent so transform sees no parent for the top
			// level.
			return @this.N()
						.Select(i => new Tuple<TSource, TSource>(i, default(TSource)))
						.IYT<Tuple<TSource, TSource>, TResult>(f => items => items.SelectMany(child => transform(child.Item1, child.Item2)
																.E()
																.Concat(
																	f(leafSelector(child.Item1)
																		.N()
																		.Select(leaf => new Tuple<TSource, TSource>(leaf, child.Item1))))));
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// </summary>
		public static IEnumerable<TResult> Y<TSource, TResult>(this TSource @this, Func<TSource, IEnumerable<TSource>> leafSelector, Transform<TSource, TResult> transform)
		{
			return @this.E()
						.Y(leafSelector, transform);
		}

		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> LY<TSource>(this IEnumerable<TSource> @this, Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> combinator)
		{
			#region Unwrap LEF's combinator

			Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> leafToBreaksAndLeafs =
							func =>
							{
								// Each expanded element is yielded before its expansion.
								var expandBreak = new Func<TSource, IEnumerable<TSource>>(item => item.L() // the leaf we expand...
																										.Concat(func(item))); // ...followed by its expansion

								var expandLeafsAndBreaks = combinator(expandBreak); // have the combinator defined by the client expand LEFs for us, in this case into more LEFs

								return item => item.L() // the leaf we expand...
												.Concat(expandLeafsAndBreaks(item)); // ...followed by its expansion
							};

			#endregion

			return @this.Y(leafToBreaksAndLeafs);
		}
		/// <summary>
		/// Provides lambda style recursion with a constant "call stack memory size", capable of indexing/paging/jumping to any depth in the hierarchy break
		/// 
		/// NOTE: THE COMBINATOR MUST BE PURE, E.G. NEVER THROW EXCEPTIONS...ALSO UNEXPECTED RESULTS WILL OCCUR IF FIRST OR LAST IS USED AS PART OF THE COMBINATION OF THIS QUERY
		/// </summary>
		public static IEnumerable<TSource> L<TSource>(this TSource @this, Func<Func<TSource, IEnumerable<TSource>>, Func<TSource, IEnumerable<TSource>>> combinator)
		{
			return @this.L().LY(combinator);
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> N<TSource>(this IEnumerable<TSource> @this)
		{
			return @this
					?? Enumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> N<TSource>(this TSource[] @this)
		{
			return @this
					?? Enumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> N<TSource>(this TSource @this)
		{
			return (@this != null)
					? new[]
						{
							@this
						}
					: Enumerable.Empty<TSource>();
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable N(this IEnumerable @this)
		{
			return @this
					?? Enumerable.Empty<object>();
		}
		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> N<TSource>(this IEnumerable @this)
		{
			return @this.N()
						.OfType<TSource>();
		}

		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> L<TSource>(this IEnumerable<TSource> @this)
		{
			return @this.N();
		}
		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		private static IEnumerable<TSource> IL<TSource>(this TSource @this)
		{
			yield return @this;
		}
		/// <summary>
		/// Returns {this} as an enumerable, excluding null Elements (for reference types)
		/// </summary>
		public static IEnumerable<TSource> L<TSource>(this TSource @this)
		{
			// Equals with null covers reference types and nullables; a value type that is not
			// nullable is never treated as null.
			return (@Equals(@this, null))
					? Enumerable.Empty<TSource>()
					: @this.IL();
		}
		/// <summary>
		/// Returns {this} as a simple IEnumerable
		/// </summary>
		public static IEnumerable<TSource> E<TSource>(this TSource @this)
		{
			if (!@Equals(@this, null))
				yield return @this;
		}

		/// <summary>
		/// Returns the first element that's not null, otherwise, depending on the enumerable (e.g. ordered) it might blow up, O(existence of Notnull)
		/// </summary>
		public static TSource FirstNotNull<TSource>(this IEnumerable<TSource> @this)
				where TSource : class
		{
			return @this.N()
						.First(e => e != null);
		}

		/// <summary>
		/// Returns the first element that's not null, otherwise, depending on the enumerable (e.g. ordered) it might blow up, O(existence of Notnull)
		/// </summary>
		public static TSource FirstNotNull<TSource>(this IEnumerable<TSource?> @this)
				where TSource : struct
		{
			// First throws when no element has a value; an empty or all-null sequence fails.
			return (TSource)@this.N()
						.First(e => e != null);
		}

		/// <summary>
		/// Returns the first element that's not null, otherwise the values default, depending on the enumerable (e.g. ordered) it might enumerate far, O(existence of Notnull)
		/// </summary>
		public static TSource FirstNotNullOrDefault<TSource>(this IEnumerable<TSource> @this)
				where TSource : class
		{
			return @this.N()
						.FirstOrDefault(e => e != null);
		}

		/// <summary>
		/// Returns the first element that's not null, otherwise the values default, depending on the enumerable (e.g. ordered) it might enumerate far, O(existence of Notnull)
		/// </summary>
		public static TSource? FirstNotNullOrDefault<TSource>(this IEnumerable<TSource?> @this)
				where TSource : struct
		{
			return @this.N()
						.FirstOrDefault(e => e != null);
		}
		#endregion

		/// <summary>
		/// Performs a JOIN between two tables, returning items matching both the outer and inner set, then returning items that don't match the outer set of deltas
		/// </summary>
		public static IEnumerable<TResult> FullGroupJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector,
																						Func<TKey, IEnumerable<TOuter>, IEnumerable<TInner>, TResult> resultSelector)
		{
			// Inner is enumerated once into a cache because it is read again below for the Except
			// step.
			var innerCached = inner.Cached();

			//	left leaning outer-inner
			var rightBiasedOuterInnerJoin =
					outer.GroupBy(outerKeySelector)
						.GroupJoin(innerCached, og => og.Key, innerKeySelector, (og, ie) =>
						{
							var ec = ie.Cached();

							// The cached group is passed to resultSelector and reused by innerJoin
							// below, so it is not enumerated twice.
							return new { og, ie = ec, result = resultSelector(og.Key, og, ec) };
						});

			//	consume once
			var results = rightBiasedOuterInnerJoin.Cached();

			//	project the inner (also knows as the right hand inner-joined part of the right-biased outer-inner join)
			var innerJoin = results.SelectMany(rbo => rbo.ie);

			//	right hand side of full-join cross join imagine, select arcs from "inner" in Venn who weren't found in "outer"
			IEnumerable<TInner> Unmatched()
			{
				var matched = new HashSet<TInner>(innerJoin);
				foreach (var i in innerCached)
					if (!matched.Contains(i))
						yield return i;
			}

			var complimenterm = Unmatched()
											.GroupBy(innerKeySelector)
											.Select(ig => resultSelector(ig.Key, Enumerable.Empty<TOuter>(), ig));

			return results.Select(rbo => rbo.result)
							.Concat(complimenterm);
		}

		#region Reflection helpers
		/// <summary>
		/// InnerExceptType is looked up by name; renaming it makes this field null and ExceptType
		/// then throws.
		/// </summary>
		private static readonly MethodInfo InnerExceptTypeGenericMethodInfo = typeof(LinqExtensions).GetMethod("InnerExceptType", BindingFlags.Static | BindingFlags.NonPublic);

		private static IEnumerable<TSource> InnerExceptType<TSource, TExceptType>(IEnumerable<TSource> source)
		{
			return source.Where(e => !(e is TExceptType));
		}

		public static IEnumerable<TSource> ExceptType<TSource>(this IEnumerable<TSource> source, Type excepType)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (excepType == null)
				throw new ArgumentNullException(nameof(excepType));

			// The type to exclude is only known at run time, so the generic method is closed over
			// it and turned into a delegate to reach the is test.
			var genericExceptType = (Func<IEnumerable<TSource>, IEnumerable<TSource>>)InnerExceptTypeGenericMethodInfo.MakeGenericMethod(typeof(TSource), excepType)
																													   .CreateDelegate(typeof(Func<IEnumerable<TSource>, IEnumerable<TSource>>));

			return genericExceptType(source);
		}
		#endregion

		public static IEnumerable<TSource> DefaultIfEmpty<TSource>(this IEnumerable<TSource> source, Func<TSource> defaultValueFactory)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// Without a factory this falls back to the standard default(TSource) when the sequence
			// is empty.
			return defaultValueFactory != null
				? DefaultIfEmptyIterator<TSource>(source, defaultValueFactory)
				: source.DefaultIfEmpty();
		}

		private static IEnumerable<TSource> DefaultIfEmptyIterator<TSource>(IEnumerable<TSource> source, Func<TSource> defaultValueFactory)
		{
			using (IEnumerator<TSource> enumerator = source.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					TSource item = default(TSource);
					do
					{
						item = enumerator.Current;
						yield return item;
					}
					while (enumerator.MoveNext());
				}
				else
				{
					// The factory is called only when the source is empty, and once for each
					// enumeration of the result.
					yield return defaultValueFactory();
				}
			}
		}

		/// <summary>
		/// Flattens an IEnumerable of IEnumerable into an IEnumerable (applies SelectMany(a => a))
		/// </summary>
		public static IEnumerable<TSource> SelectMany<TSource>(this IEnumerable<IEnumerable<TSource>> source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			return SelectManyIterator(source);
		}

		private static IEnumerable<TSource> SelectManyIterator<TSource>(IEnumerable<IEnumerable<TSource>> source)
		{
			foreach (var columns in source)
				foreach (TSource item in columns)
					yield return item;
		}

		/// <summary>
		/// Combines a collection of different data sources into a single set of aggregate value per row
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="sources"></param>
		/// <param name="selector"></param>
		/// <returns></returns>
		public static IEnumerable<TResult> ZipMany<TSource, TResult>(this IEnumerable<IEnumerable<TSource>> sources, Func<TSource[], TResult> selector)
		{
			return sources.ZipMany((row, values) => selector(values));
		}

		/// <summary>
		/// Combines a collection of different data sources into a single set of aggregate value per row
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="sources"></param>
		/// <param name="selector"></param>
		/// <returns></returns>
		public static IEnumerable<TResult> ZipMany<TSource, TResult>(this IEnumerable<IEnumerable<TSource>> sources, Func<int, TSource[], TResult> selector)
		{
			// The sources enumerator is disposed when this method returns, but the query it
			// returns is still lazy and reads from it later.
			using (var enumerator = sources.GetEnumerator())
				if (enumerator.MoveNext())
					return enumerator.ZipManyIterator()
									.Select((sourceElements, row) => selector(row, sourceElements.ToArray()));
				else
					return default(TResult).N();
		}

		/// <summary>
		/// Combines a collection of different data sources into a single set of aggregate yielded items per Zip row
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="sourcesEnumerator"></param>
		/// <returns></returns>
		public static IEnumerable<IEnumerable<TSource>> ZipManyIterator<TSource>(this IEnumerator<IEnumerable<TSource>> sourcesEnumerator)
		{
			var current = sourcesEnumerator.Current;

			// The last source ends the recursion; each of its elements becomes a one-item row.
			if (!sourcesEnumerator.MoveNext())
				return current.Select(c => c.ToSimpleEnumerable());

			var nexts = sourcesEnumerator.ZipManyIterator();

			// Zip stops at the shortest source, so the row count is the length of the shortest
			// source; lengths 3, 5 and 4 give 3 rows.
			return current.Zip(nexts, (c, n) => c.ToSimpleEnumerable().Concat(n));
		}

		/// <summary>
		/// Performs a lazy O(N ln N) sort on "this" IEnumerable
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		public static IEnumerable<TSource> Sort<TSource>(this IEnumerable<TSource> @this)
		{
			return @this.OrderBy(o => o);
		}

		/// <summary>
		/// Filters "this" with a predicate that also receives the elements accepted so far
		/// </summary>
		public static IEnumerable<TSource> WherePrevious<TSource>(this IEnumerable<TSource> @this, Func<IReadOnlyList<TSource>, TSource, bool> previousPredicate)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			if (previousPredicate == null)
				throw new ArgumentNullException(nameof(previousPredicate));

			return WherePreviousIterator(@this, previousPredicate);
		}

		private static IEnumerable<TSource> WherePreviousIterator<TSource>(IEnumerable<TSource> @this, Func<IReadOnlyList<TSource>, TSource, bool> previousPredicate)
		{
			var list = new List<TSource>();

			// The predicate sees only the elements accepted before it; list grows after each
			// acceptance because Where is lazy and runs one element at a time.
			foreach (var processed in @this.Where(elem => previousPredicate(list, elem)))
			{
				list.Add(processed);

				yield return processed;
			}
		}

		/// <summary>
		/// Filters "this" with a predicate that also receives the elements accepted so far
		/// </summary>
		public static ParallelQuery<TSource> WherePrevious<TSource>(this ParallelQuery<TSource> @this, Func<IReadOnlyList<TSource>, TSource, bool> previousPredicate)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			if (previousPredicate == null)
				throw new ArgumentNullException(nameof(previousPredicate));

			// Acceptance depends on order, so filtering runs sequentially and only the result is
			// parallel.
			return WherePreviousIterator(@this, previousPredicate)
						.AsParallel();
		}

		/// <summary>
		/// Creates a HashSet from "this"
		/// </summary>
		public static HashSet<TSource> ToHashSet<TSource>(IEnumerable<TSource> @this)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			return new HashSet<TSource>(@this);
		}

		/// <summary>
		/// Creates a HashSet from "this" using the specified comparer
		/// </summary>
		public static HashSet<TSource> ToHashSet<TSource>(IEnumerable<TSource> @this, IEqualityComparer<TSource> comparer)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			return new HashSet<TSource>(@this, comparer);
		}

		/// <summary>
		/// Repeats "this" endlessly
		/// </summary>
		public static IEnumerable<TSource> ToInfiniteEnumerable<TSource>(this TSource @this)
		{
			// Never ends; callers must bound it, for example with Take or Zip.
			while (true)
				yield return @this;
		}

		#region Transform Definition
		/// <summary>
		/// Represents a Parent to Child, as SubChild{ parent subchild subchild }, and a result TResult
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="child"></param>
		/// <param name="parent">Can be null, when the child item concerned by the invocation of transform is the Item1 in a hierarchy</param>
		/// <returns></returns>
		public delegate TResult Transform<in TSource, out TResult>(TSource child, TSource parent);
		#endregion

		/// <summary>
		/// Returns the wrapped function unchanged, typed after {this}
		/// </summary>
		public static Func<TSource, TResult> W<TSource, TResult>(this TSource @this, Func<TSource, TResult> wrap)
		{
			// Returns the delegate as it is; the receiver only serves to fix TSource for type
			// inference.
			return wrap;
		}
	}
}
