/*
 * Runs a list of commands in order against one shared context and undoes them in reverse. Do stops
 * at the first step that returns false. It records each step's index before running it, so Undo
 * walks back from that index to zero. Undo therefore also undoes the step that failed or threw.
 */
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class CompositeCommand<T> : ICommand<T>
    {
        protected readonly IList<ICommand<T>> CommandChain;
        private readonly NPLog _log;
        /// <summary>
        /// For example, if the third of six steps returns false, this is 2 and Undo calls steps 2,
        /// 1 and 0. An Undo that returns false ends the rollback early.
        /// </summary>
        private int _lastRunIndex;

        public CompositeCommand(NPLog log)
        {
            CommandChain = new List<ICommand<T>>();
            _log = log;
            _lastRunIndex = 0;
        }

        public CompositeCommand(IList<ICommand<T>> commandChain, NPLog log)
        {
            CommandChain = commandChain;
            _log = log;
            _lastRunIndex = 0;
        }

        public bool Do(T context)
        {
            if (CommandChain == null)
                return true;

            for (var i = 0; i < CommandChain.Count; i++)
            {
                _lastRunIndex = i; // Keep track of how far we've got, just in case we have to undo.
                if (!CommandChain[_lastRunIndex].Do(context))
                    return false;
            }
            return true;
        }

        public bool Undo(T context)
        {
            if (CommandChain == null)
                return true;

            // Undo any commands that have been done, in reverse order.
            for (var i = _lastRunIndex; i >= 0; i--)
            {
                if (!CommandChain[i].Undo(context))
                    return false;
            }
            return true;
        }
    }
}
