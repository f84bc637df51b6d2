/*
 * Wraps a task-returning delegate and an optional predicate as a command that data binding can run
 * and code can await through ExecuteAsync. The explicit ICommand members forward to the public
 * CanExecute and ExecuteAsync. The ICommand event accessors forward to the public
 * CanExecuteChanged event, so subscribers through either view share one handler list and are
 * notified by RaiseCanExecuteChanged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.WeakSubscription;

namespace Zalmeto.Core.ViewModels
{
    public class AwaitableDelegateCommand<T> : IAsyncCommand<T>, ICommand
    {

        private readonly Func<object, Task> _executeMethod;

        private readonly Func<object, bool> _canExecuteMethod;

        public AwaitableDelegateCommand(Func<object, Task> executeMethod, Func<object, bool> canExecuteMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            if (canExecuteMethod == null) throw new ArgumentNullException("canExecuteMethod");

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Leaves the predicate null, which CanExecute treats as always enabled.
        /// </summary>
        public AwaitableDelegateCommand(Func<object, Task> executeMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            _executeMethod = executeMethod;
        }

        public Task ExecuteAsync(T obj)
        {
            return _executeMethod(obj);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        public bool CanExecute(object obj)
        {
	        if (_canExecuteMethod == null) return true;
	        return _canExecuteMethod(obj);
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add
            {
                CanExecuteChanged += value;
            }
            remove
            {
                CanExecuteChanged -= value;
            }
        }

        public event EventHandler CanExecuteChanged;

        public ICommand Command
        {
            // Returns the same instance, so binding through Command behaves the same as binding
            // the object itself.
            get { return this; }
        }

        void ICommand.Execute(object parameter)
        {
            // The returned task is discarded, so binding callers do not wait for it and its
            // exceptions are not observed here. The cast fails when the parameter is not a T.
            ExecuteAsync((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise(this);
        }
    }
}
