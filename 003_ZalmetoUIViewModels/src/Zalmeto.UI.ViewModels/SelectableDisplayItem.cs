/*
 * Bindable selection state. Selected raises a change notification only when its value actually
 * changes, and SelectCommand toggles it and then calls the OnSelectChanged hook for subclasses.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class SelectableDisplayItem : MvxNotifyPropertyChanged
    {
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (value != _selected)
                {
                    _selected = value;
                    RaisePropertyChanged(() => Selected);
                }
            }
        }

        private MvxCommand _selectCommand;
        public ICommand SelectCommand
        {
            get
            {
                _selectCommand = _selectCommand ?? new MvxCommand(Select);
                return _selectCommand;
            }
        }

        private void Select()
        {
            Selected = !Selected;
            OnSelectChanged();
        }

        /// <summary>
        /// Runs only through SelectCommand, after the Selected notification; setting Selected
        /// directly does not call it.
        /// </summary>
        protected virtual void OnSelectChanged() { }
    }
}
