/*
 * Holds an ordered list of chain commands and links them as they are added. Head is the first
 * command, each command's Successor is the next one, and the last command points to the Tail
 * created in the constructor. ExecuteChain starts at Head. ExecutionList reports which listed
 * commands ran, and ResetChainExecution clears those flags, the tail's included, before a new run.
 * AutoBuild creates commands from type names through reflection and appends them in the order they
 * are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalmeto.Core.Utility.CoR
{
    public class ChainCommandContainer<T> : IChainCommandContainer<T>
    {
        private readonly List<IChainCommand<T>> commandList;

        private IChainCommand<T> head;

        private IChainCommand<T> tail;

        public ChainCommandContainer()
        {
            this.commandList = new List<IChainCommand<T>>();
            this.Tail = new ChainCommandTail<T>();
        }

        public IChainCommand<T> Head
        {
            get
            {
                return this.head;
            }

            private set
            {
                this.head = value;
            }
        }

        public IChainCommand<T> Tail
        {
            get
            {
                return this.tail;
            }

            private set
            {
                this.tail = value;
            }
        }

        public void ExecuteChain(T arg)
        {
            // Head stays null until the first AddCommand, so at least one command must be added
            // before this call.
            this.Head.Execute(arg);
        }

        public void ResetChainExecution()
        {
            foreach (var command in this.commandList)
            {
                command.Reset();
            }

            this.Tail.Reset();
        }

        public ICollection<IChainCommand<T>> ExecutionList()
        {
            return (from chainCommand in this.commandList where chainCommand.WasExecuted select chainCommand).ToList();
        }

        public void AutoBuild(string commandNamespace, IEnumerable<string> commandNames)
        {
            foreach (var commandName in commandNames)
            {
                var typename = string.Format("{0}.{1}", commandNamespace, commandName);
                // The type is looked up first in the assembly that defines the container's
                // concrete class, and then in the assembly that GetCallingAssembly reports.
                var t = this.GetType().GetTypeInfo().Assembly.GetType(typename);
                if (t == null)
                {
                    //on Android, can use GetCallingAssembly to solve it
                    Assembly asm = (Assembly)typeof(Assembly).GetTypeInfo().
                        GetDeclaredMethod("GetCallingAssembly").
                        Invoke(null, new object[] { });
                    t = asm.GetType(typename);
                }
                // Each named type needs a public parameterless constructor and must implement
                // IChainCommand<T>; a name found in neither assembly leaves t null, and
                // CreateInstance then throws.
                var commandObj = Activator.CreateInstance(t) as IChainCommand<T>;
                this.AddCommand(commandObj);
            }
        }

        public void AutoBuild(string commandNamespace, string convension)
        {
            //on Android, can use GetCallingAssembly to solve it
            Assembly asm = (Assembly)typeof(Assembly).GetTypeInfo().
                GetDeclaredMethod("GetCallingAssembly").
                Invoke(null, new object[] { });
            var assemblyTypes = asm.DefinedTypes;
            foreach (TypeInfo info in assemblyTypes)
            {
                // Every defined type whose full name ends with the convention string is created,
                // in DefinedTypes order, whatever its namespace.
                if (!info.FullName.EndsWith(convension))
                {
                    continue;
                }

                var t = asm.GetType(info.FullName);
                var commandObj = Activator.CreateInstance(t) as IChainCommand<T>;
                this.AddCommand(commandObj);
            }
        }

        public int CommandCount
        {
            get
            {
                return this.commandList.Count;
            }
        }

        public void AddCommand(IChainCommand<T> command)
        {
            // Example: adding A sets Head to A and links A to Tail; adding B then relinks A to B
            // and links B to Tail.
            if (this.CommandCount == 0)
            {
                this.Head = command;
                command.Successor = this.Tail;
            }
            else
            {
                this.commandList[this.CommandCount - 1].Successor = command;
                command.Successor = this.Tail;
            }

            this.commandList.Add(command);
        }
    }
}
