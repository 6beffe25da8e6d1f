/*
 * Decides whether the missing-or-corrupt database dialog shows, and handles its buttons.
 * Visibility is recomputed on each read. A corruption message forces it on; otherwise, outside
 * UWP, it checks that both database files exist and meet minimum sizes. On UWP the main button
 * runs recovery in place; elsewhere it opens the download page and ends the process, as Close
 * does.
 */
using System;
using System.IO;
using System.Windows.Input;
using CommandWpf = GalaSoft.MvvmLight.CommandWpf;
using Command = GalaSoft.MvvmLight.Command;
using Velvotro.Core.Enums;
using Velvotro.Core.Exceptions;
using Velvotro.Messages.FUE;
using Process = System.Diagnostics.Process;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
	public class DataBaseNotFoundViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		private bool _isDatabaseCorrupted;

		public bool IsVisible
		{
			get
			{
				if (_isDatabaseCorrupted)
				{
					return true;
				}

				if (Icons8Core.IsUWP)
				{
					return false;
				}
				try
				{
					var databaseDirectory = Icons8Core.FileSystem.GetDataBaseDirectory().FullName;
					var dbFile = new FileInfo(Path.Combine(databaseDirectory, "FullIcons.ldb"));
					var indexFile = new FileInfo(Path.Combine(databaseDirectory, "FullIconsIndex.ldb"));

					// Files below the thresholds count as missing: under 1 MiB for the index or
					// under 200 MiB for the data file, so a 150 MiB data file shows the dialog.
					return !dbFile.Exists || !indexFile.Exists || indexFile.Length < 1 * 1024 * 1024 || dbFile.Length < 200 * 1024 * 1024;
				}
				catch (Exception e)
				{
					// An error while probing is reported, and the dialog stays hidden.
					IconsApp.Slack.WriteToSlack(e);
					return false;
				}
			}
		}
		public ICommand CloseCommand { get; }
		public ICommand DownloadUpdateCommand { get; }
		public string Message { get; set; } = "Please get and install the latest version of Pichon.";
		public string OkText { get; set; } = "Get latest version";

		public DataBaseNotFoundViewModel()
		{
			CloseCommand = new CommandWpf.RelayCommand(OnClose);
			DownloadUpdateCommand = new Command.RelayCommand(OnDownloadUpdate);

			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<DatabaseCorruptedMessage>(this, OnDatabaseCorruptedMessage);
		}

		/// <summary>
		/// Only the first message changes state, and later ones return early. The button text
		/// changes only on UWP, where the button runs recovery instead of a download.
		/// </summary>
		private void OnDatabaseCorruptedMessage(DatabaseCorruptedMessage msg)
		{
			if (_isDatabaseCorrupted)
			{
				return;
			}

			_isDatabaseCorrupted = true;
			Message = "We can try to recover database";
			if (Icons8Core.IsUWP)
			{
				OkText = "Run recovery";
			}
			RaisePropertyChanged(nameof(IsVisible));
			RaisePropertyChanged(nameof(Message));
			RaisePropertyChanged(nameof(OkText));
		}

		private void OnDownloadUpdate()
		{
			if (Icons8Core.IsUWP)
			{
				IconsApp.Repo.RecoverDatabase();
				_isDatabaseCorrupted = false;
				RaisePropertyChanged(nameof(IsVisible));
				return;
			}
			Icons8Core.NavigatePath(Icons8Core.Urls.DownloadNewVersion + Icons8Core.Urls.GetQuery(AnalyticsEventType.DownloadUpdateClicked));
			OnClose();
		}

		private void OnClose()
		{
			Process.GetCurrentProcess().Kill();
		}
	}
}
