/*
 * Contracts for a chain of commands. A container adds commands and exposes Head, Tail and
 * CommandCount, and each command refers to another through Successor. ExecuteChain takes one
 * argument of type T. WasExecuted reports whether a command ran, and Reset and ResetChainExecution
 * exist alongside it. AutoBuild builds a chain from a namespace plus command names or a convention
 * string.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Utility.CoR
{
    public interface IChainCommandContainer<T>
    {
        void AddCommand(IChainCommand<T> command);
        int CommandCount { get; }
        IChainCommand<T> Head { get; }
        IChainCommand<T> Tail { get; }
        void ExecuteChain(T i);
        void ResetChainExecution();
        ICollection<IChainCommand<T>> ExecutionList();

        void AutoBuild(string commandNamespace,
            IEnumerable<string> commandNames);

        void AutoBuild(string commandNamespace, string convension);
    }

    public interface IChainCommand<T>
    {
        IChainCommand<T> Successor { get; set; }
        bool WasExecuted { get; }
        string Name { get; set; }

        void Execute(T arg);
        void Reset();
    }
}
