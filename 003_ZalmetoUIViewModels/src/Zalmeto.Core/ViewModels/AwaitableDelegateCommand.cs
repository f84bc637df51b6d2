/*
 * Adapts parameterless execute and can-execute delegates to the generic command by wrapping them
 * in lambdas that ignore the command parameter.
 */
using System;
using System.Threading.Tasks;
using Zalmeto.Core.ViewModels;

namespace Zalmeto.Core.ViewModels
{
    public class AwaitableDelegateCommand : AwaitableDelegateCommand<object>, IAsyncCommand<object>, IAsyncCommand
    {
        public AwaitableDelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
            // The base constructor only sees non-null lambdas, so these checks are what reject a
            // null delegate, and they run after the base constructor.
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            if (canExecuteMethod == null) throw new ArgumentNullException("canExecuteMethod");
        }

        public AwaitableDelegateCommand(Func<Task> executeMethod)
            : base(o => executeMethod())
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
        }

        public new IAsyncCommand<object> Command
        {
            get { return this; }
        }
    }
}
