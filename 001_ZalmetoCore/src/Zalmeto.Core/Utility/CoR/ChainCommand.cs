/*
 * A chain link that marks itself as executed and forwards the argument to its Successor;
 * subclasses that override Execute must call base.Execute to keep the chain going.
 */
namespace Zalmeto.Core.Utility.CoR
{
    public class ChainCommand<T> : IChainCommand<T>
    {

        public ChainCommand()
        {
            this.WasExecuted = false;
            this.Name = "";
        }

        public virtual IChainCommand<T> Successor { get; set; }

        public bool WasExecuted { get; protected set; }

        public string Name { get; set; }

        public virtual void Execute(T arg)
        {
            this.WasExecuted = true;
            if (this.Successor != null)
            {
                this.Successor.Execute(arg);
            }
        }

        public void Reset()
        {
            this.WasExecuted = false;
        }
    }
}
