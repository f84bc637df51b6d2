/*
 * Ends a command chain: setting a successor throws, reading it gives null, and Execute only marks
 * the command as executed.
 */
using System;

namespace Zalmeto.Core.Utility.CoR
{
    public class ChainCommandTail<T> : ChainCommand<T>
    {
        public override IChainCommand<T> Successor
        {
            get { return null; }
            set { throw new ArgumentOutOfRangeException("value", "ChainCommandTail cannot have a successor"); }
        }

        public override void Execute(T arg)
        {
            this.WasExecuted = true;
        }
    }
}
