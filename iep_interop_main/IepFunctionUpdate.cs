using System;

namespace iep_interop_main
{
	/// <summary>
	/// The updater: checks the update feed, downloads a package on a worker thread and reports
	/// through the five callbacks given to Init, which it keeps alive while it lives.
	/// </summary>
	public class IepFunctionUpdate
	{
		private Action<string> started;
		private Action<string, long, int, string, int> progress;
		private Action<string, string> completed;
		private Action<string, int> failed;
		private Action<string> restart;

		/// <summary>
		/// 0 when every callback is given and the updater is usable.
		/// </summary>
		public int Init(Action<string> started, Action<string, long, int, string, int> progress,
			Action<string, string> completed, Action<string, int> failed, Action<string> restart)
		{
			if (started == null || progress == null || completed == null || failed == null || restart == null)
				return 1;
			this.started = started;
			this.progress = progress;
			this.completed = completed;
			this.failed = failed;
			this.restart = restart;
			return 0;
		}

		/// <summary>
		/// (version, size, date, notes, url) of a release newer than current_version; null when
		/// current_version is the newest.
		/// </summary>
		public static Tuple<string, string, string, string, string> CheckForUpdates(string current_version, int platform)
		{
			return CNET.CheckForUpdates(current_version, platform);
		}

		public void DeleteOldPack(string version)
		{
			CNET.DeleteOldPack(version);
		}

		/// <summary>
		/// 0 when the download started; the callbacks then report it.
		/// </summary>
		public int Start(string version, string url)
		{
			if (this.started == null)
				return 1;
			int result = CNET.StartDownload(version, url, this.started, this.progress, this.completed, this.failed, this.restart);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Cancels the download of version; delete_pack also removes what was downloaded. 0 = stopped.
		/// </summary>
		public int Stop(string version, bool delete_pack)
		{
			return CNET.StopDownload(version, delete_pack);
		}

		public static void ExecuteApp(string path)
		{
			CNET.ExecuteApp(path);
		}
	}
}
