/*
 * Sends usage-statistics reports over HTTP, with each public method posting one fixed path through
 * PostBuryPointReport. The request URL is built from the telemetry server address, "/admin", the
 * path, and the machine's MAC address as a "mac" query parameter. The MAC address is fetched once
 * and cached on the running App object. Any failure comes back as false instead of being thrown,
 * and true means the JSON reply's "code" reads 200.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace iep_app.Utils
{
    class BuryPointHttp
    {
        /// <summary>
        /// 统计请求
        /// </summary>
        /// <param name="http_address">请求地址</param>
        /// <returns>成功返回true</returns>
        static async private Task<bool> PostBuryPointReport(string http_address)
        {
            // One try block covers the MAC lookup, the network call and JSON parsing, so an
            // exception from any of them becomes a false result.
            try
            {
                // 获取mac地址
                var app = System.Windows.Application.Current as App;
                // Application.Current is null outside a running WPF application, and the as-cast
                // also gives null if the application object is not an App, leaving nowhere to read
                // or cache the MAC address.
                if(app == null)
                {
                    return false;
                }
                if(app.mac_address == null)
                {
                    // The lookup runs only while the cached value is null; once it succeeds, the
                    // stored result is reused by every later report.
                    app.mac_address = iep_interop_main.IepFunction.GetMacAddress();
                    // A null result is not cached, so the next report tries the lookup again.
                    if(app.mac_address == null)
                    {
                        return false;
                    }
                }
                // This check comes after the MAC lookup, so a call with an empty path can still
                // perform and cache that lookup before it fails.
                if(http_address == null || http_address.Length == 0)
                {
                    return false;
                }
                // 创建HTTP请求
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ServerAddress.Telemetry + "/admin" + http_address + "?mac=" + app.mac_address);
                // The URL above has the form telemetry address + "/admin" + path + "?mac=" +
                // address, so "/statistic/buryhelp" posts to .../admin/statistic/buryhelp?mac=....
                // A null Proxy sends the request directly, without any system proxy.
                request.Proxy = null;
                request.Method = "POST";
                // All data travels in the query string, so the POST has an empty body and no
                // request stream is written.
                request.ContentLength = 0;
                // 获取响应
                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                // GetResponseAsync throws WebException for non-success HTTP statuses, and that
                // lands in the catch below; reaching this point means the server answered with a
                // success status.
                using (Stream responseStream = response.GetResponseStream())
                {
                    // 将响应转成字符串
                    using (StreamReader sReader = new StreamReader(responseStream))
                    {
                        string string_result = await sReader.ReadToEndAsync();
                        JObject jObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(string_result);
                        // Success is read from the JSON body, not the HTTP status. A missing
                        // "code" key, or a reply that is not a JSON object, throws and yields
                        // false. The comparison uses the string form, so a numeric 200 and a
                        // string "200" both match.
                        if(jObject["code"].ToString() == "200")
                        {
                            // 统计成功
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// 提交进入 分区(视力筛查/视频/壁纸) 页面得统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForZonePageRadioButton()
        {
            // Each wrapper differs only in the path it posts, and returns the shared method's
            // result unchanged.
            return await PostBuryPointReport("/statistic/buryhome");
        }

        /// <summary>
        /// 提交进入 预览 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForPreviewPageRadioButton()
        {
            return await PostBuryPointReport("/statistic/burypreview");
        }

        /// <summary>
        /// 提交进入 场景 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForScenePageRadioButton()
        {
            return await PostBuryPointReport("/statistic/buryscene");
        }

        /// <summary>
        /// 提交进入 设置 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForSettingPageRadioButton()
        {
            return await PostBuryPointReport("/statistic/burysetting");
        }
        
        /// <summary>
        /// 提交进入 高级 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForAdvancePageRadioButton()
        {
            return await PostBuryPointReport("/statistic/burysenior");
        }
        

        /// <summary>
        /// 提交进入 关于 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForAboutPageRadioButton()
        {
            return await PostBuryPointReport("/statistic/buryabout");
        }

        /// <summary>
        /// 提交进入 帮助 页面的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForHelpPageButton()
        {
            return await PostBuryPointReport("/statistic/buryhelp");
        }

        /// <summary>
        /// 提交进入 视频 分区的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForVideoZonePageButton()
        {
            return await PostBuryPointReport("/statistic/buryvideo");
        }

        /// <summary>
        /// 提交进入 壁纸 分区的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForWallPaperZonePageButton()
        {
            return await PostBuryPointReport("/statistic/burywallpaper");
        }

        /// <summary>
        /// 提交进入 视力筛查 分区的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForEyeCheckZonePageButton()
        {
            return await PostBuryPointReport("/statistic/buryeyeTest");
        }

        /// <summary>
        /// 提交 防护模式->退出 的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForSceneExitButton()
        {
            return await PostBuryPointReport("/statistic/burycloseScene");
        }

        /// <summary>
        /// 提交 防护模式->添加 的统计请求
        /// </summary>
        /// <returns>成功返回true</returns>
        async public static Task<bool> PostBuryPointReportForSceneAddButton()
        {
            return await PostBuryPointReport("/statistic/buryaddScene");
        }
    }
}
