/*
 * Static HTTP helpers for the video zone: a count query and a paged list query against the zone
 * server's client list endpoint, a cover download decoded into an image, and a like request. The
 * count and list calls run their blocking request on the thread pool through Task.Run, while the
 * cover and like calls await the async request API directly. Every method catches any exception
 * and reports failure as null, or as false for the like call, so callers check these values
 * instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iep_app.Utils
{
    class VideoZoneHttp
    {
        // 取得视频总数
        public static async Task<long?> GetVideoListCountWithHttp(string search_title = "")
        {
            // Task.Run moves the synchronous GetResponse and ReadToEnd calls off the calling
            // thread, so the caller that awaits this is not blocked.
            return await Task.Run(() =>
            {
                try
                {
                    // Asking for one row per page keeps the reply small, since only its total
                    // field is read.
                    string uri = ServerAddress.Zone + "/admin/video/clientList?useful=0&pageSize=1&pageNum=1";

                    // 搜索标题
                    if (search_title != "")
                    {
                        // A null title is not equal to the empty default, so it reaches this line,
                        // is escaped as an empty string and adds an empty videoTitle parameter.
                        uri += "&videoTitle=" + Uri.EscapeDataString(search_title ?? "");
                    }

                    // 语言过滤
                    string title_lang = (string)Application.Current.TryFindResource("ZonePage_VideoZonePage_LanguageFilter");
                    // The language comes from the application resources, so the filter follows the
                    // loaded dictionary; a missing key gives null, and the parameter is appended
                    // with no value.
                    uri += "&videoLanguage=" + title_lang;

                    // 请求配置
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                    // A null proxy makes the request connect directly and ignore any system proxy
                    // settings.
                    req.Proxy = null;
                    req.Method = "GET";// 请求类型
                    req.Timeout = 10000;// 请求超时时间 10s
                    req.ReadWriteTimeout = 10000;// 连接获取数据超时时间 10s

                    // 发送请求
                    using (Stream responseStream = req.GetResponse().GetResponseStream())
                    {
                        // 处理返回数据
                        using (StreamReader sReader = new StreamReader(responseStream))
                        {
                            JObject json = (JObject)JsonConvert.DeserializeObject(sReader.ReadToEnd());
                            // Only a code of 200 counts as success; any other code yields null,
                            // the same result as a network or parse failure.
                            if (json["code"].ToString() != "200")
                            {
                                return null;
                            }
                            // A missing total makes the indexer return null, so ToString throws
                            // and the catch turns that into null; a non-numeric total fails
                            // long.Parse the same way.
                            long? count = long.Parse(json["total"].ToString());
                            return count;
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Fetches one page of videos, with page_size and page_num placed in the query as given.
        /// Null means the request or the response code failed, and an empty list means no row
        /// passed the checks.
        /// </summary>
        public static async Task<List<VideoInfo>> GetVideoListWithHttp(long page_size, long page_num, string search_title = "")
        {
            return await Task.Run(() =>
            {
                try
                {
                    string uri = string.Format(
                            ServerAddress.Zone + "/admin/video/clientList?useful=0&pageSize={0}&pageNum={1}",
                            page_size, page_num);

                    // 搜索标题
                    if (search_title != "")
                    {
                        uri += "&videoTitle=" + Uri.EscapeDataString(search_title ?? "");
                    }

                    // 语言过滤
                    string title_lang = (string)Application.Current.TryFindResource("ZonePage_VideoZonePage_LanguageFilter");
                    uri += "&videoLanguage=" + title_lang;

                    // 请求配置
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                    req.Proxy = null;
                    req.Method = "GET";// 请求类型
                    req.Timeout = 10000;// 请求超时时间 10s
                    req.ReadWriteTimeout = 40000;// 连接获取数据超时时间 40s

                    // 发送请求
                    using (Stream responseStream = req.GetResponse().GetResponseStream())
                    {
                        // 处理返回数据
                        using (StreamReader sReader = new StreamReader(responseStream))
                        {
                            List<VideoInfo> video_lst = new List<VideoInfo>();

                            JObject json = (JObject)JsonConvert.DeserializeObject(sReader.ReadToEnd());
                            if (json["code"].ToString() != "200")
                            {
                                return null;
                            }

                            //获取视频列表
                            foreach (var item in json["rows"].Children().ToList())
                            {
                                if (item.Type == JTokenType.Object)
                                {
                                    JObject single_video = (JObject)item;
                                    if (single_video.ContainsKey("id")
                                        && single_video.ContainsKey("videoTitle") &&
                                        single_video.ContainsKey("createTime") &&
                                        single_video.ContainsKey("hot") &&
                                        single_video.ContainsKey("videoCover") &&
                                        single_video.ContainsKey("videoAddress"))
                                    {
                                        string id = single_video["id"].ToString();
                                        if (id != "")
                                        {
                                            string title = single_video["videoTitle"].ToString();
                                            // TryParse stops a bad value from throwing: a hot of
                                            // "abc" drops only that row instead of failing the
                                            // whole page through the catch.
                                            if (title != "" && DateTime.TryParse(single_video["createTime"].ToString(), out DateTime pub_time)
                                                && double.TryParse(single_video["hot"].ToString(), out double hot))
                                            {
                                                string cover_addr = single_video["videoCover"].ToString();
                                                if (cover_addr.StartsWith("http"))
                                                {
                                                    string video_addr = single_video["videoAddress"].ToString();
                                                    if (video_addr.StartsWith("http"))
                                                    {
                                                        VideoInfo single_video_info = new VideoInfo(id, title, pub_time, hot, cover_addr, video_addr);
                                                        video_lst.Add(single_video_info);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            return video_lst;
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        // 获取视频封面
        public static async Task<System.Drawing.Image> GetVideoCoverWithHttp(string cover_address)
        {
            // Unlike the list calls, this awaits GetResponseAsync directly without Task.Run and
            // sets no timeout values; an invalid address or data that is not an image also ends in
            // null.
            try
            {
                // 请求配置
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(cover_address);
                req.Proxy = null;
                req.Method = "GET";// 请求类型

                // 发送请求
                var response = (HttpWebResponse)await req.GetResponseAsync();

                // 处理返回数据
                using (Stream responseStream = response.GetResponseStream())
                {
                    // The body is copied into memory so the decoded image does not depend on the
                    // network stream, which is disposed when the using block ends.
                    Stream streamResponse = new MemoryStream();
                    await responseStream.CopyToAsync(streamResponse);
                    // Image.FromStream reads from the stream's current position, so it is rewound
                    // from the end where CopyToAsync left it.
                    streamResponse.Position = 0;
                    return System.Drawing.Image.FromStream(streamResponse);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // 点赞
        public static async Task<bool> PostVideoHotWithHttp(string id)
        {
            // Registers a like for the given id by POSTing with an empty body; returns true only
            // when the reply's code is 200, and false on any other code or any error.
            try
            {
                // 请求配置
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ServerAddress.Zone + "/admin/video/addHot?id=" + id);
                req.Proxy = null;
                req.Method = "POST";// 请求类型
                // ContentLength 0 declares the empty POST body, since no request stream is
                // written.
                req.ContentLength = 0;

                // 发送请求
                var response = (HttpWebResponse)await req.GetResponseAsync();

                // 处理返回数据
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader sReader = new StreamReader(responseStream))
                    {
                        JObject json = (JObject)JsonConvert.DeserializeObject(await sReader.ReadToEndAsync());
                        if (json["code"].ToString() == "200")
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
