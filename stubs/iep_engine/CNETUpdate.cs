// Stand-in for the native engine's updater (update server check and package download). The feed
// is the folder or file named by IEP_UPDATE_FEED: a text file (update.txt in a folder) of
// key=value lines version, date, notes and package (a file beside it). "Download" copies the
// package into IEP_ENGINE_DIR/update/<version>/, reporting progress as it goes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace iep_interop_main
{
    public static partial class CNET
    {
        /// <summary>One running download: its worker and its cancel flag.</summary>
        private class Download
        {
            public Thread worker;
            public volatile bool cancel;
            public volatile bool delete_pack;
        }

        private static readonly Dictionary<string, Download> downloads = new Dictionary<string, Download>();
        private const int error_file_not_found = 2;
        private const int error_busy = 170;

        private static Dictionary<string, string> ReadFeed(out string feed_dir)
        {
            feed_dir = null;
            string feed = Environment.GetEnvironmentVariable("IEP_UPDATE_FEED");
            if (string.IsNullOrEmpty(feed))
                return null;
            if (Directory.Exists(feed))
                feed = Path.Combine(feed, "update.txt");
            if (!File.Exists(feed))
                return null;
            feed_dir = Path.GetDirectoryName(Path.GetFullPath(feed));
            return File.ReadAllLines(feed).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
        }

        private static string SizeText(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int level = 0;
            for (; value >= 1024 && level < 3; ++level)
                value /= 1024;
            return string.Format("{0:0.#} {1}", value, units[level]);
        }

        /// <summary>(version, size, date, notes, package path) when the feed holds a newer version; null otherwise.</summary>
        public static Tuple<string, string, string, string, string> CheckForUpdates(string current_version, int platform)
        {
            var feed = ReadFeed(out string feed_dir);
            if (feed == null || !feed.TryGetValue("version", out string version) || !feed.TryGetValue("package", out string package)
                || !Version.TryParse(version, out Version newest) || !Version.TryParse(current_version, out Version current)
                || newest <= current)
                return null;
            string path = Path.Combine(feed_dir, package);
            string size = File.Exists(path) ? SizeText(new FileInfo(path).Length) : "";
            feed.TryGetValue("date", out string date);
            feed.TryGetValue("notes", out string notes);
            return Tuple.Create(version, size, date ?? "", (notes ?? "").Replace("\\n", "\n"), path);
        }

        private static string UpdateFolder() => Path.Combine(Folder(), "update");

        /// <summary>Removes the packages of every version but this one.</summary>
        public static void DeleteOldPack(string version)
        {
            if (!Directory.Exists(UpdateFolder()))
                return;
            foreach (string dir in Directory.GetDirectories(UpdateFolder()).Where(d => Path.GetFileName(d) != version))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Starts copying url into the update folder on a worker; 0 = started. started (or restart,
        /// when a partial package of this version is there) comes first, then progress
        /// (total size, percent, speed, unit level 0-3 = B/K/M/G), then completed(path) or
        /// failed(Win32 code).
        /// </summary>
        public static int StartDownload(string version, string url, Action<string> started, Action<string, long, int, string, int> progress,
            Action<string, string> completed, Action<string, int> failed, Action<string> restart)
        {
            if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(url))
                return error_file_not_found;
            lock (downloads)
            {
                if (downloads.ContainsKey(version))
                    return error_busy;
                Download download = new Download();
                string target = Path.Combine(UpdateFolder(), version, Path.GetFileName(url));
                download.worker = new Thread(() => Copy(version, url, target, download, started, progress, completed, failed, restart));
                download.worker.IsBackground = true;
                downloads[version] = download;
                download.worker.Start();
            }
            return 0;
        }

        private static void Copy(string version, string url, string target, Download download, Action<string> started,
            Action<string, long, int, string, int> progress, Action<string, string> completed, Action<string, int> failed, Action<string> restart)
        {
            string path = null;
            int error = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (File.Exists(target))
                    restart(version);
                else
                    started(version);
                Stopwatch clock = Stopwatch.StartNew();
                using (FileStream from = File.OpenRead(url))
                using (FileStream to = File.Create(target))
                {
                    long total = from.Length, done = 0;
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while (!download.cancel && (read = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        to.Write(buffer, 0, read);
                        done += read;
                        double speed = done / Math.Max(clock.Elapsed.TotalSeconds, 0.001);
                        int level = 0;
                        for (; speed >= 1024 && level < 3; ++level)
                            speed /= 1024;
                        progress(version, total, total == 0 ? 100 : (int)(done * 100 / total), speed.ToString("0.0"), level);
                    }
                }
                if (!download.cancel)
                    path = target;
                else if (download.delete_pack)
                    Directory.Delete(Path.GetDirectoryName(target), true);
            }
            catch (FileNotFoundException)
            {
                error = error_file_not_found;
            }
            catch (Exception e)
            {
                error = e.HResult & 0xFFFF;
            }
            // The download is over before the last callback, so the callback may start another.
            lock (downloads)
                downloads.Remove(version);
            if (error != 0)
                failed(version, error);
            else if (path != null)
                completed(version, path);
        }

        /// <summary>Cancels this version's download; delete_pack also removes what was copied. 0 = stopped.</summary>
        public static int StopDownload(string version, bool delete_pack)
        {
            Download download;
            lock (downloads)
                downloads.TryGetValue(version ?? "", out download);
            if (download != null)
            {
                download.delete_pack = delete_pack;
                download.cancel = true;
                // From a callback the worker stops by itself once the callback returns.
                if (Thread.CurrentThread != download.worker)
                    download.worker.Join();
            }
            else if (delete_pack && Directory.Exists(Path.Combine(UpdateFolder(), version ?? "")))
            {
                Directory.Delete(Path.Combine(UpdateFolder(), version), true);
            }
            return 0;
        }

        public static void ExecuteApp(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
