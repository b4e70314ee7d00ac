/*
 * Holds the details of one wallpaper and fetches its image over HTTP on a background thread,
 * publishing the result as a stream with change notification. The constructor starts a thread that
 * blocks until LoadWallPaper, GetWallPaper or GetWallPaperStream sets start_event and
 * restart_event, and StopWallpaper wakes it with the stop flag set so it exits. The thread sets
 * end_event once a stream arrives, when stopped, or briefly after a failed attempt. The getters
 * wait on end_event, then read WallpaperStream. Static helpers convert between that stream, GDI+
 * images and frozen WPF bitmap sources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace iep_app.Utils
{
    class WallPaperInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Frees the GDI bitmap handles made by GetHbitmap, which CreateBitmapSourceFromHBitmap
        /// copies but does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        private Stream wallpaper_stream;
        private Thread wallpaper_thread;

        public event PropertyChangedEventHandler PropertyChanged;

        public string id { get; set; }
        public string title { get; set; }
        public double hot { get; set; }
        public string cover_address { get; set; }
        public string wallpaper_address { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, including from the worker thread,
        /// so handlers run on whichever thread assigned.
        /// </summary>
        public Stream WallpaperStream
        {
            get { return wallpaper_stream; }
            set
            {
                wallpaper_stream = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("WallpaperStream"));
                }
            }
        }

        /// <summary>
        /// start_event gates the first attempt, restart_event wakes each attempt, stop_event is a
        /// flag tested with Wait(0), and end_event releases callers waiting for a result.
        /// </summary>
        private ManualResetEventSlim start_event = new ManualResetEventSlim();
        private ManualResetEventSlim restart_event = new ManualResetEventSlim();
        private ManualResetEventSlim end_event = new ManualResetEventSlim();
        private ManualResetEventSlim stop_event = new ManualResetEventSlim();

        public WallPaperInfo(
            string id,
            string title,
            double hot,
            string cover_address,
            string wallpaper_address)
        {
            this.id = id;
            this.title = title;
            this.hot = hot;
            this.cover_address = cover_address;
            this.wallpaper_address = wallpaper_address;
            this.WallpaperStream = null;
            this.wallpaper_thread = new Thread(() =>
            {
                // Parks the thread until the first request or stop, so nothing is downloaded for
                // wallpapers never asked for.
                start_event.Wait();
                if (stop_event.Wait(0))
                {
                    end_event.Set();
                    return;
                }
                while (true)
                {
                    // Wakes on a request or after 10 minutes, whichever comes first; the reset
                    // makes the next loop wait again.
                    restart_event.Wait(TimeSpan.FromMinutes(10));
                    restart_event.Reset();
                    if (stop_event.Wait(0))
                    {
                        end_event.Set();
                        return;
                    }
                    // .Result blocks this background thread until the download task finishes.
                    var s = WallPaperZoneHttp.GetWallPaperWithHttp(this.wallpaper_address).Result;   
                    if (s != null)
                    {
                        this.WallpaperStream = s;
                        // end_event stays set after success, so later getters return at once with
                        // the same stream.
                        end_event.Set(); 
                        return;
                    }
                    //壁纸加载失败
                    end_event.Set();
                    // After a failure, waiters are released for about one second and see a null
                    // stream; end_event is then cleared so later callers wait for the next
                    // attempt.
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                    end_event.Reset();
                    continue;
                }
                
            });
            this.wallpaper_thread.IsBackground = true;
            this.wallpaper_thread.Start();
        }

        /// <summary>
        /// Starts loading without waiting; repeated calls only re-wake an attempt.
        /// </summary>
        public void LoadWallPaper()
        {
            start_event.Set();
            restart_event.Set();
        }

        public void StopWallpaper()
        {
            // The stop flag is set before the wake-ups so the thread sees it when it resumes.
            this.stop_event.Set();
            this.start_event.Set();
            this.restart_event.Set();
        }

        /// <summary>
        /// 异步等待壁纸线程终止
        /// 如果壁纸未加载 则会触发加载
        /// </summary>
        public async Task<Image> GetWallPaper()
        {
            // The blocking wait runs on the thread pool so the caller's thread is not held while
            // downloading.
            await Task.Run(() =>
            {
                start_event.Set();
                restart_event.Set();
                end_event.Wait();
            });
            // Null here means the wallpaper was stopped or the last attempt failed.
            if (WallpaperStream == null)
            {
                return null;
            }
            return GetImageFromStream(this.WallpaperStream);
        }

        /// <summary>
        /// 异步等待壁纸线程终止
        /// 如果壁纸未加载 则会触发加载
        /// </summary>
        public async Task<Stream> GetWallPaperStream()
        {
            await Task.Run(() =>
            {
                start_event.Set();
                restart_event.Set();
                end_event.Wait();
            });
            // Returns the shared stream itself; its position is wherever the last reader left it.
            return this.WallpaperStream;
        }

        public static Image GetImageFromStream(Stream stream)
        {
            // The same stream is decoded again for every view of it, so each read starts at 0.
            stream.Position = 0;
            // GDI+ needs the stream kept open for as long as the returned Image is used.
            return Image.FromStream(stream);
        }

        public static ImageSource GetImageSourceFromStream(Stream stream)
        {
            // Decodes, copies into a Bitmap, then converts; Freeze lets the result be used from
            // any thread.
            stream.Position = 0;
            using (Image image = Image.FromStream(stream))
            {
                using (Bitmap bitmap = new Bitmap(image))
                {
                    IntPtr hbitmap = bitmap.GetHbitmap();
                    var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hbitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                    WallPaperInfo.DeleteObject(hbitmap);
                    bitmapSource.Freeze();
                    return bitmapSource;
                }
            }
        }

        public static ImageSource GetImageSourceFromImage(Image image)
        {
            // The caller's image is copied, not disposed.
            using (Bitmap bitmap = new Bitmap(image))
            {
                IntPtr hbitmap = bitmap.GetHbitmap();
                var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                hbitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
                WallPaperInfo.DeleteObject(hbitmap);
                bitmapSource.Freeze();
                return bitmapSource;
            }
        }

        public static Image GetImageFromBitmapSource(BitmapSource bitmap_source)
        {
            var w = bitmap_source.PixelWidth;
            var h = bitmap_source.PixelHeight;
            var bitmap = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            var data = bitmap.LockBits(new Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source; for 1920×1080, stride is 7680 and the
            // buffer 8,294,400 bytes.
            bitmap_source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
