/*
 * Holds one video's id, title, creation time, hot score and cover and video addresses. Every
 * property has a public setter except create_time, which is fixed by the constructor.
 */
using System;

namespace iep_app.Utils
{
    internal class VideoInfo
    {
        public string id { get; set; }
        public string title { get; set; }

        public DateTime create_time { get; }
        public double hot { get; set; }
        public string cover_address { get; set; }
        public string video_address { get; set; }

        public VideoInfo(string id, string title, DateTime create_time, double hot, string cover_address, string video_address)
        {
            this.id = id;
            this.title = title;
            this.create_time = create_time;
            this.hot = hot;
            this.cover_address = cover_address;
            this.video_address = video_address;
        }
    }
}
