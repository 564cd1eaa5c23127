/*
 * Runs an ordered chain of commands on one shared context and, when one throws, undoes from that
 * command back to the first. Return values of Do are ignored, so only exceptions stop the chain.
 * Each Undo has its own try block, so a failing undo does not stop the rest.
 */
using System;
using Garvovex.JaldaRex.Manager.Commands;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Strategy
{
    public abstract class BaseStrategy<T> : IStrategy<T>
    {
        private readonly ICommand<T>[] _commandChain;
        private readonly NPLog _log;

        protected BaseStrategy(NPLog logger, ICommand<T>[] cmdChain)
        {
            _log = logger;
            _commandChain = cmdChain;
        }

        public void Launch(T context)
        {
            // Declared outside the loop so the catch knows where the chain stopped: if the third
            // command (i = 2) throws, Undo runs on indexes 2, 1 and 0, including the command that
            // failed.
            var i = 0;
            try
            {
                for (; i < _commandChain.Length; i++)
                {
                    _commandChain[i].Do(context);
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Error processing command chain, trying to undo performed operations.\nError: {0}", e.Message);
                for (var u = i; u >= 0; u--)
                {
                    try
                    {
                        _commandChain[u].Undo(context);
                    }
                    catch (Exception exceptionUndoing)
                    {
                        _log.ErrorFormat(
                            "Error undoing command type: {0}.\nError: {1}", _commandChain[u].GetType().Name, exceptionUndoing.Message);
                    }
                }
            }
        }
    }
}
