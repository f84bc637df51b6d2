/*
 * Holds a single visibility flag and notifies bound views only when its value actually changes.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Zalmeto.UI.ViewModels
{
	public class MyZalmetoPage : MvxNotifyPropertyChanged
	{
		private bool _isVisible;

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value != _isVisible)
				{
					_isVisible = value;
					RaisePropertyChanged(() => IsVisible);
				}
			}
		}
	}
}
