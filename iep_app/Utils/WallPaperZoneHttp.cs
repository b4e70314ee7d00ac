/*
 * Static HTTP helpers for the wallpaper zone: a count query and a paged list query against the
 * wallpaper client list endpoint, downloads of a cover as a decoded image and of a full wallpaper
 * as an in-memory stream, and a like request. The count and list calls wrap synchronous requests
 * in Task.Run, while the downloads and the like call await the async request API. Every method
 * catches any exception and returns null, or false for the like call. Unlike the video helpers,
 * neither query takes a title search or a language filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iep_app.Utils
{
    class WallPaperZoneHttp
    {
        // 取得壁纸总数
        public static async Task<long?> GetWallPaperListCountWithHttp()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // 请求配置
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ServerAddress.Zone + "/admin/wallpaper/clientList?useful=0&pageSize=1&pageNum=1");
                    // With Proxy set to null, the request goes straight to the server and ignores
                    // system proxy settings.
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
                            // A code other than 200 yields null, the same result as a timeout or
                            // an unparsable body.
                            if (json["code"].ToString() != "200")
                            {
                                return null;
                            }
                            // A missing total makes the indexer return null, so ToString throws
                            // and the catch turns that into null.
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
        /// Returns one page of wallpapers, with page_size and page_num placed in the query as
        /// given. Null signals a failed request or a non-200 code, and an empty list means no row
        /// passed the checks.
        /// </summary>
        public static async Task<List<WallPaperInfo>> GetWallPaperListWithHttp(long page_size, long page_num)
        {
            return await Task.Run(() =>
            {
                try
                {
                    string uri = string.Format(
                        ServerAddress.Zone + "/admin/wallpaper/clientList?useful=0&pageSize={0}&pageNum={1}",
                        page_size, page_num);

                    // 请求配置
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                    req.Proxy = null;
                    req.Method = "GET";// 请求类型
                    req.Timeout = 10000;// 请求超时时间 10s
                    // Reading may take up to 40s here, against 10s in the count query.
                    req.ReadWriteTimeout = 40000;// 连接获取数据超时时间 40s

                    // 发送请求
                    using (Stream responseStream = req.GetResponse().GetResponseStream())
                    {
                        // 处理返回数据
                        using (StreamReader sReader = new StreamReader(responseStream))
                        {
                            List<WallPaperInfo> wallpaper_lst = new List<WallPaperInfo>();

                            // A body that is not a JSON object makes the cast or the code lookup
                            // throw, which ends in null.
                            JObject json = (JObject)JsonConvert.DeserializeObject(sReader.ReadToEnd());
                            if (json["code"].ToString() != "200")
                            {
                                return null;
                            }

                            //获取壁纸列表
                            foreach (var item in json["rows"].Children().ToList())
                            {
                                // A row is kept only if it is an object with all five keys, a
                                // non-empty id and title, a hot that parses as a double, and cover
                                // and wallpaper addresses starting with http; unlike videos, no
                                // createTime is needed.
                                if (item.Type == JTokenType.Object)
                                {
                                    JObject single_wallpaper = (JObject)item;
                                    if (single_wallpaper.ContainsKey("id")
                                        && single_wallpaper.ContainsKey("wallpaperTitle")
                                        && single_wallpaper.ContainsKey("hot") &&
                                        single_wallpaper.ContainsKey("wallpaperCover") &&
                                        single_wallpaper.ContainsKey("wallpaperAddress"))
                                    {
                                        string id = single_wallpaper["id"].ToString();
                                        if (id != "")
                                        {
                                            string title = single_wallpaper["wallpaperTitle"].ToString();
                                            // A hot of "7" parses to 7.0 and the row goes on,
                                            // while "n/a" fails TryParse and only that row is
                                            // dropped.
                                            if (title != "" && double.TryParse(single_wallpaper["hot"].ToString(), out double hot))
                                            {
                                                string cover_addr = single_wallpaper["wallpaperCover"].ToString();
                                                if (cover_addr.StartsWith("http"))
                                                {
                                                    string wallpaper_addr = single_wallpaper["wallpaperAddress"].ToString();
                                                    if (wallpaper_addr.StartsWith("http"))
                                                    {
                                                        WallPaperInfo single_wallpaper_info = new WallPaperInfo(id, title, hot, cover_addr, wallpaper_addr);
                                                        wallpaper_lst.Add(single_wallpaper_info);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            return wallpaper_lst;
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        // 获取壁纸封面
        public static async Task<Image> GetWallPaperCoverWithHttp(string cover_address)
        {
            // Awaits the async request API directly without Task.Run and sets no timeouts; an
            // address that is not a valid URI, or data that is not an image, yields null.
            try
            {
                // 请求配置
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(cover_address);
                req.Proxy = null;
                req.Method = "GET";// 请求类型

                // 发送请求
                HttpWebResponse response = (HttpWebResponse)await req.GetResponseAsync();

                // 处理返回数据
                using (Stream responseStream = response.GetResponseStream())
                {
                    // The body is buffered so the image outlives the disposed network stream, and
                    // rewound after the copy so decoding starts at its first byte.
                    Stream streamResponse = new MemoryStream();
                    await responseStream.CopyToAsync(streamResponse);
                    streamResponse.Position = 0;
                    return Image.FromStream(streamResponse);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // 获取壁纸
        public static async Task<Stream> GetWallPaperWithHttp(string wallpaper_address)
        {
            // Downloads the full wallpaper into memory instead of returning the response stream,
            // because the network stream is disposed when the using block ends.
            try
            {
                // 请求配置
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wallpaper_address);
                req.Proxy = null;
                req.Method = "GET";// 请求类型

                // 发送请求
                HttpWebResponse response = (HttpWebResponse)await req.GetResponseAsync();

                // 处理返回数据
                using (Stream responseStream = response.GetResponseStream())
                {
                    // The returned MemoryStream is rewound to its start and is owned by the caller,
                    // who must dispose it.
                    Stream streamResponse = new MemoryStream();
                    await responseStream.CopyToAsync(streamResponse);
                    streamResponse.Position = 0;
                    return streamResponse;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // 点赞
        public static async Task<bool> PostWallPaperHotWithHttp(string id)
        {
            // Sends the like as a POST with an empty body and the id appended to the query
            // unchanged; returns true only when the reply's code is 200.
            try
            {
                // 请求配置
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ServerAddress.Zone + "/admin/wallpaper/addHot?id=" + id);
                req.Proxy = null;
                req.Method = "POST";// 请求类型
                req.ContentLength = 0;

                // 发送请求
                HttpWebResponse response = (HttpWebResponse)await req.GetResponseAsync();

                // 处理返回数据
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader sReader = new StreamReader(responseStream))
                    {
                        JObject json = (JObject)JsonConvert.DeserializeObject(await sReader.ReadToEndAsync());
                        // A reply without a code field makes the lookup throw, and the catch
                        // reports that as false.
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
