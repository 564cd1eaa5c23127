/*
 * Holds three optional end conditions for a trigger, a date, an event count and a day count, each
 * paired with its own Active flag. Nothing here links a value to its flag, so a value may be set
 * while its flag is false, and any number of flags may be true at once.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TriggerEnd
    {
        #region private fields

        private Guid _id;
        private DateTime? _date;
        private int? _eventCount;
        private int? _dayCount;


        private bool _dateActive;
        private bool _eventCountActive;
        private bool _dayCountActive;

        #endregion

        #region properties

        public Guid Id { get { return _id; } set { _id = value; } }
        public DateTime? Date { get { return _date; } set { _date = value; } }
        public int? EventCount { get { return _eventCount; } set { _eventCount = value; } }
        public int? DayCount { get { return _dayCount; } set { _dayCount = value; } }
        public bool DateActive { get { return _dateActive; } set { _dateActive = value; } }
        public bool EventCountActive { get { return _eventCountActive; } set { _eventCountActive = value; } }
        public bool DayCountActive { get { return _dayCountActive; } set { _dayCountActive = value; } }
        #endregion
    }
}
