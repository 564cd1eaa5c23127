/*
 * Tracks which visibility tickets are currently on and mirrors them into one document variable as
 * a semicolon-wrapped list. Callers add or remove plain, exclusive ('!'-prefixed) or default
 * tickets. Each actual change rebuilds the list, writes it only when it differs from the last
 * written value, and then calls WaitForIdle on the document. A variable must be assigned before
 * any change is written, and assigning one clears all tickets.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	sealed class IxroRaVisibilityManager
	{
		private const string DefaultTicketId = "0";
		private static readonly char[] TicketAlphabet =
			Enumerable.Range(48, 10).Concat(Enumerable.Range(97, 26)).Concat(Enumerable.Range(65, 26)).Select(i => (char)i).ToArray(); // only alpha-numeric characters
		private readonly object _sync = new object();
		private readonly ConcurrentDictionary<string, bool> _visibleTicketIds = new ConcurrentDictionary<string, bool>();
		private readonly IxroRaDocument _document;

		private long _counter;
		private IxroRaVariable _variable;
		private string _currentValue = "";

		public IxroRaVisibilityManager(IxroRaDocument document)
		{
			_document = document;
		}

		/// <summary>
		/// Encodes the next counter value in base 62 over TicketAlphabet, least significant digit
		/// first: 1 gives the character at index 1, and 63 gives index 1 followed by index 1 again.
		/// </summary>
		public string GetNewVisibilityTicketId()
		{
			var value = Interlocked.Increment(ref _counter);
			var sb = new StringBuilder();
			do
			{
				sb.Append(TicketAlphabet[value % TicketAlphabet.Length]);
				value /= TicketAlphabet.Length;
			} while (value > 0);
			return sb.ToString();
		}

		public string GetExclusiveVisibilityTicketId(IGraphicalObject hideableObject)
		{
			return '!' + hideableObject.HideTicketId;
		}

		public IxroRaVariable Variable
		{
			get { return _variable; }
			set
			{
				lock (_sync)
				{
					_variable = value;
					// Assigning null only drops the variable; the tickets and the last written
					// value are kept.
					if (_variable == null)
						return;
					_visibleTicketIds.Clear();
					_variable.SetRawValue("");
					_currentValue = "";
					_document.WaitForIdle(30000);
				}
			}
		}

		public string DefaultVisibilityTicketId
		{
			get { return DefaultTicketId; }
		}

		private void UpdateVariable()
		{
			string originalValue;
			lock (_sync)
			{
				// Keys are joined with ';' after Sort and wrapped in semicolons, so keys "0" and
				// "5" in that order give ";0;5;"; no keys give an empty string.
				originalValue = _visibleTicketIds.Count == 0
					? ""
					: string.Format(";{0};",
						_visibleTicketIds.Select(kp => kp.Key).Sort().Aggregate((a, b) => string.Format("{0};{1}", a, b)));
				if (_currentValue == originalValue)
					return;
				_currentValue = originalValue;
				Variable.SetRawValue(originalValue);
				_document.WaitForIdle(30000);
			}
		}

		private void SetVisibility(string hideTicketId, bool visible)
		{
			bool value;
			// TryAdd fails on an existing key and TryRemove fails on a missing one, so a call that
			// changes nothing skips the variable update.
			if (!(visible
				? _visibleTicketIds.TryAdd(hideTicketId, true)
				: _visibleTicketIds.TryRemove(hideTicketId, out value)))
				return;
			UpdateVariable();
		}

		public bool IsVisible(IGraphicalObject graphicalObject)
		{
			return _visibleTicketIds.ContainsKey(graphicalObject.HideTicketId);
		}

		public void SetVisibility(IGraphicalObject graphicalObject, bool visible)
		{
			SetVisibility(graphicalObject.HideTicketId, visible);
		}

		public void SetExclusiveVisibility(IGraphicalObject graphicalObject, bool visible)
		{
			SetVisibility(GetExclusiveVisibilityTicketId(graphicalObject), visible);
		}

		public void RestoreOriginalVisibility()
		{
			SetVisibility(DefaultVisibilityTicketId, true);
		}

		public void HideAllObjects()
		{
			if (_visibleTicketIds.Count == 0)
				return;
			_visibleTicketIds.Clear();
			UpdateVariable();
		}

		public void ShowJustManagedObjects()
		{
			SetVisibility(DefaultVisibilityTicketId, false);
		}

		public void Reset()
		{
			lock (_sync)
			{
				Variable = null;
				_visibleTicketIds.Clear();
				_currentValue = "";
				_counter = 0;
			}
		}
	}
}
