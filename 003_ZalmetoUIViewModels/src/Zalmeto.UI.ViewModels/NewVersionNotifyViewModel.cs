/*
 * Backs the new-version dialog. Setting UpdateInfo fills in the download link, the temp-folder
 * target path and the minor flag. CloseCommand then either downloads and launches the new file or
 * postpones the update. The choice is stored in configuration and broadcast as a
 * DelayUpdateMessage, and RequestCloseDialog reports the outcome to whatever hosts the dialog.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Repositories.Messages;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Zalmeto.Core.Plugins.UIDialogService;
using System.Threading.Tasks;

namespace Zalmeto.UI.ViewModels
{
	public class NewVersionNotifyViewModel : MvxViewModel, IDialogResultNotify
	{
		private string _closeText = "Later";
		private MvxCommand<bool> _closeCommand;

		public NewVersionNotifyViewModel()
		{
			
		}
		
		public ICommand CloseCommand
		{
			get
			{
				_closeCommand = _closeCommand ?? new MvxCommand<bool>(Close);
				return _closeCommand;
			}
		}

		/// <summary>
		/// True downloads off the UI thread, starts the downloaded file and shuts the application
		/// down; on failure it returns early, so the dialog stays open showing the failure text.
		/// False with a non-minor update closes the main window, publishes a LoginMessage with
		/// false, and closes the dialog with a false result.
		/// </summary>
		async private void Close(bool bUpdate)
		{
			var ok = true;
			var config = Mvx.Resolve<IConfiguration>();
			config.DelayUpdate = !bUpdate;
			var messenger = Mvx.Resolve<IMvxMessenger>();
			messenger.Publish(new DelayUpdateMessage(this, config.DelayUpdate));
			if (bUpdate)
			{
				CloseText = "Downloading";
				var zalmeto = Mvx.Resolve<IZalmetoService>();
				// DownloadFile runs on a pool thread and returns a bool, and the await resumes on
				// the UI context so CloseText can be set safely.
				var task = Task.Run(() => zalmeto.DownloadFile(this.Url, this.LocalPath));
				
				// downloading

				// deal result
				var bSucceed = await task;
				if (bSucceed)
				{
					Process.Start(LocalPath);
					Application.Current.Shutdown();
				}
				else
				{
					CloseText = "Download fail";
					return;
				}

			}
			else
			{
				if (!IsMinor)
				{
					Application.Current.MainWindow.Close();
					ok = false;
					
					messenger.Publish(new LoginMessage(this, false));
				}
			}
			
			if (RequestCloseDialog != null)
			{
				RequestCloseDialog(this, new DialogResultEventArgs(ok));
			}
		}

		public UpdateInfo UpdateInfo
		{
			set
			{
				IsMinor = value.Type == UpdateType.Minor;
				Url = value.Link;
				// GetFileName keeps the text after the last slash, so a link ending in setup.exe
				// becomes the temp folder joined with setup.exe.
				LocalPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(value.Link));
			}
		}
		public bool IsMinor { get; set; }
		public string Url { get; set; }
		public string LocalPath { get; set; }
		public string CloseText
		{
			get { return _closeText; }
			set
			{
				_closeText = value;
				RaisePropertyChanged(() => CloseText);
			}
		}
		public string Version { get; set; }
		public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
	}
}
