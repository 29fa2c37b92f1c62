// Stand-in for the FileDownloader component (namespace FileDownload), which no registry serves.
// Downloads a file (http, https or file address) into a folder, synchronously or asynchronously,
// with progress and completion events, over System.Net.WebClient. On Linux a downloaded file is made runnable, as
// any downloaded program is on Windows (the updater starts the setup it downloads).
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace FileDownload
{
	public class FileDownloadProgressChangedEventArgs : EventArgs
	{
		public FileDownloadProgressChangedEventArgs(int progressPercentage) { ProgressPercentage = progressPercentage; }
		public int ProgressPercentage { get; private set; }
	}

	public class FileDownloadCompletedEventArgs : EventArgs
	{
		public FileDownloadCompletedEventArgs(string result, Exception error, bool canceled)
		{
			Result = result;
			Error = error;
			Canceled = canceled;
		}
		/// <summary>Path of the downloaded file.</summary>
		public string Result { get; private set; }
		public Exception Error { get; private set; }
		public bool Canceled { get; private set; }
	}

	public class FileDownloader
	{
		class TimeoutWebClient : WebClient
		{
			public TimeSpan Timeout;
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest request = base.GetWebRequest(address);
				if (Timeout > TimeSpan.Zero)
					request.Timeout = (int)Timeout.TotalMilliseconds;
				return request;
			}
		}

		TimeoutWebClient client;

		public event EventHandler<FileDownloadProgressChangedEventArgs> DownloadProgressChanged;
		public event EventHandler<FileDownloadCompletedEventArgs> DownloadCompleted;

		/// <summary>Replace a file of the same name in the destination folder; else the download gets a name of its own.</summary>
		public bool Overwrite { get; set; }
		public TimeSpan Timeout { get; set; }

		/// <summary>Downloads url into destDir and raises DownloadCompleted before it returns.</summary>
		public void Download(string url, string destDir)
		{
			string target = null;
			Exception error = null;
			try
			{
				target = Prepare(url, destDir);
				client.DownloadFile(new Uri(url), target);
				MakeRunnable(target);
			}
			catch (Exception ex)
			{
				error = ex;
				Discard(target);
			}
			OnCompleted(new FileDownloadCompletedEventArgs(error == null ? target : null, error, false));
		}

		/// <summary>Starts downloading url into destDir; progress and completion come as events.</summary>
		public void DownloadAsync(string url, string destDir)
		{
			string target = Prepare(url, destDir);
			client.DownloadProgressChanged += (s, e) =>
			{
				EventHandler<FileDownloadProgressChangedEventArgs> h = DownloadProgressChanged;
				if (h != null)
					h(this, new FileDownloadProgressChangedEventArgs(e.ProgressPercentage));
			};
			client.DownloadFileCompleted += (s, e) =>
			{
				if (e.Error != null || e.Cancelled)
					Discard(target);
				else
					MakeRunnable(target);
				OnCompleted(new FileDownloadCompletedEventArgs(e.Error == null && !e.Cancelled ? target : null, e.Error, e.Cancelled));
			};
			client.DownloadFileAsync(new Uri(url), target);
		}

		public void DownloadAsyncCancel()
		{
			if (client != null)
				client.CancelAsync();
		}

		string Prepare(string url, string destDir)
		{
			client = new TimeoutWebClient { Timeout = Timeout };
			string name = Path.GetFileName(new Uri(url).LocalPath);
			if (string.IsNullOrEmpty(name))
				name = "download";
			Directory.CreateDirectory(destDir);
			string target = Path.Combine(destDir, name);
			if (Overwrite && File.Exists(target))
				File.Delete(target);
			for (int i = 1; File.Exists(target); i++)
				target = Path.Combine(destDir, Path.GetFileNameWithoutExtension(name) + "(" + i + ")" + Path.GetExtension(name));
			return target;
		}

		static void MakeRunnable(string file)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				chmod(file, 0x1ED); // rwxr-xr-x
		}

		[DllImport("libc", SetLastError = true)]
		static extern int chmod(string path, uint mode);

		static void Discard(string file)
		{
			try
			{
				if (file != null && File.Exists(file))
					File.Delete(file);
			}
			catch (IOException)
			{
			}
		}

		void OnCompleted(FileDownloadCompletedEventArgs e)
		{
			EventHandler<FileDownloadCompletedEventArgs> h = DownloadCompleted;
			if (h != null)
				h(this, e);
		}
	}
}

namespace FileDownload
{
	/// <summary>Argument type of the updater's DownloadProgressHandler delegate.</summary>
	public class DownloadEventArgs : EventArgs
	{
	}
}
