// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.ViewModels, .Views): property change notification, view models,
// commands, the application and its start, view-model requests and their loading.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DoNotRaisePropertyChanged
    }

    // Raises synchronously on the caller's thread.
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (body != null ? body.Operand : property.Body) as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Expected a property expression such as () => Name", "property");
            }
            RaisePropertyChanged(member.Member.Name);
        }

        public void RaisePropertyChanged(string whichProperty)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public virtual void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public virtual void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (InterceptRaisePropertyChanged(changedArgs) == MvxInpcInterceptionResult.DoNotRaisePropertyChanged)
            {
                return;
            }
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, changedArgs);
            }
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }

    public interface IMvxViewModel : INotifyPropertyChanged
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        // The view models take no parameters: parameterValuesObject is passed empty.
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            // The argument is dropped and the request carries no parameter values, unlike
            // MvvmCross, which copies the object's properties into the request for the new view
            // model.
            return MvxViewModelRequest.Show(MvxViewModelRequest.For<TViewModel>());
        }
    }

    public interface IMvxBundle
    {
    }

    public class MvxRequestedBy
    {
    }

    public class MvxViewModelRequest
    {
        public Type ViewModelType { get; set; }

        public static MvxViewModelRequest For<TViewModel>()
        {
            return new MvxViewModelRequest { ViewModelType = typeof(TViewModel) };
        }

        // Hands the request to the registered view dispatcher; false when there is none.
        public static bool Show(MvxViewModelRequest request)
        {
            IMvxViewDispatcher dispatcher;
            return Mvx.TryResolve(out dispatcher) && dispatcher.ShowViewModel(request);
        }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    // Builds the view model through the container (registration if any, else constructor injection).
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            // The view model is only constructed here, whereas the MvvmCross view-model locator
            // also calls its Init and Start methods after constructing it.
            return (IMvxViewModel)Mvx.Resolve(request.ViewModelType);
        }
    }

    public class MvxCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise(this);
        }
    }

    public class MvxCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ConvertParameter(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(ConvertParameter(parameter));
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise(this);
        }

        private static T ConvertParameter(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, parameter.ToString());
            }
            return (T)Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            MvxViewModelRequest.Show(MvxViewModelRequest.For<TViewModel>());
        }
    }
}

namespace Cirrious.MvvmCross.Views
{
    using Cirrious.MvvmCross.ViewModels;

    // The platform presents view models: registered in Mvx by the platform setup.
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
    }
}
