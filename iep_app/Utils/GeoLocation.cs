/*
 * Finds a latitude/longitude pair in three independent ways. The first asks a public IP
 * geolocation web service and reads the "lat" and "lon" fields from its JSON. The second uses the
 * Windows location API through IepFunctionLocation on a dedicated STA thread, and asks for
 * permission on the UI dispatcher when the first attempt reports it is missing. The third parses a
 * coordinate string typed by the user. The HTTP lookup and the string parser report failure as
 * null rather than throwing.
 */
using iep_interop_main;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Windows;

namespace iep_app.Utils
{
    internal class GeoLocation
    {
        public static async Task<Location> GetLocationWithHttp()
        {
            try
            {
                // Setting Proxy to null sends the request directly, ignoring any system proxy.
                var webRequest = (HttpWebRequest)WebRequest.Create("http://ip-api.com/json");
                webRequest.Proxy = null;
                webRequest.Method = "GET";

                // A connection failure or an error status code throws a WebException from
                // GetResponseAsync, which the catch below turns into null.
                var response = (HttpWebResponse)await webRequest.GetResponseAsync();
                
                using (Stream responseStream = response.GetResponseStream())
                {
                    // 读取流内容
                    using (StreamReader sReader = new StreamReader(responseStream))
                    {
                        var content = await sReader.ReadToEndAsync();
                        // 解析JSON字符串为JObject
                        var json = (JObject)JsonConvert.DeserializeObject(content);
                        // A response with no "lat" or "lon" key makes the indexer return null, so
                        // ToString throws and the method returns null through the catch. A body
                        // that is not a JSON object fails the cast above in the same way.
                        string lat_string = json["lat"].ToString();
                        string lon_string = json["lon"].ToString();

                        if (double.TryParse(lat_string, out double latitude) &&
                            double.TryParse(lon_string, out double longitude))
                        {
                            return new Location(latitude, longitude);
                        }

                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // Every exception is swallowed, so callers only ever see a Location or null.
                return null;
            }
        }

        /// <summary>
        /// 使用Windows LocationAPI获取定位信息，超时10秒
        /// 第一个返回值是位置，为空则定位失败
        /// 第二个返回值执行过程中tip是否发生过变化
        /// </summary>
        public async Task<Tuple<Location, bool>> GetLocationWithILocation()
        {
            // 将耗时的API调用放在后台线程执行
            return await Task.Run(() =>
            {
                // Stays null when the first report fails and no permission tip was raised. In that
                // case the Task yields null itself, not a tuple holding a null location.
                Tuple<Location, bool> location = null;

                // 必须在STA线程中执行
                var thread = new Thread(() =>
                {
                    // using确保资源一定释放
                    using (var iepLocation = new IepFunctionLocation())
                    {
                        int result = 0;
                        double latitude = 0.0;
                        double longitude = 0.0;
                        bool tip = false;
                        // Waits up to 10000 ms. Latitude and longitude are filled through ref only
                        // on success, and 0 means success. tip is set by the call and selects the
                        // permission branch below.
                        result = iepLocation.WaitForLocationReport(10000, ref latitude, ref longitude, ref tip);
                        if (result == 0)// 成功获取到定位信息
                        {
                            // The second item is false because the location came without any
                            // permission prompt.
                            location = new Tuple<Location, bool>(new Location(latitude, longitude), false);
                        }
                        else if (tip)// 设置端未授权
                        {
                            // Dispatcher.Invoke runs synchronously on the UI thread. This STA
                            // thread blocks until the permission request returns, and its status
                            // is written back into the shared result variable.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                using (var permissionLocation = new IepFunctionLocation())
                                {
                                    var wnd = Application.Current.MainWindow;
                                    if (wnd == null)
                                    {
                                        // Any non-zero value here counts as failure in the check
                                        // below, so a missing main window ends in (null, true).
                                        result = 0x10CC;
                                        return;
                                    }
                                    IntPtr windowHandle = new WindowInteropHelper(wnd).Handle;

                                    result = permissionLocation.RequestPermissions(windowHandle, true);
                                }
                            });
                            if (result == 0)// 授权成功
                            {
                                // Retries with the same 10000 ms timeout on the original
                                // IepFunctionLocation instance, now that permission has been
                                // granted.
                                result = iepLocation.WaitForLocationReport(10000, ref latitude, ref longitude, ref tip);
                                if (result == 0)// 成功获取到定位信息
                                {
                                    location = new Tuple<Location, bool>(new Location(latitude, longitude), false);
                                    return;
                                }
                            }
                            // Reached when permission is refused, when the retry fails, or when
                            // there is no main window. The second item true tells the caller that
                            // the permission prompt was involved.
                            location = new Tuple<Location, bool>(null, true);
                        }
                        else
                        {
                            // location is left null on this path, so the caller receives null with
                            // no tuple.
                            Log.LogError("Failed to WaitForLocationReport, error: {0}", result);
                        }
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Join blocks the Task.Run pool thread until the worker finishes, so location is
                // final when it is returned on the next line.
                thread.Join();
                return location;
            });
        }

        /// <summary>
        /// Turns a full-width comma into an ASCII comma and removes ordinary spaces, then tries the
        /// signed format first and the hemisphere-letter format second. For example, "39.9， 116.4"
        /// becomes "39.9,116.4", which the signed pattern accepts as (39.9, 116.4).
        /// </summary>
        public static Location TryParse(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value?.Replace('，', ',');
            // Only the space character is removed. Tabs and other whitespace remain and are
            // handled by the \s parts of both patterns.
            value = value?.Replace(" ", "");
            return TryParseSigned(value) ?? TryParseSuffixed(value);
        }

        private static Location TryParseSigned(string value)
        {
            // Matches two decimal numbers, each with an optional leading + or -, separated by a
            // comma or whitespace. The first number becomes latitude and the second longitude.
            const string regStr = @"^([\+\-]?\d+(?:\.\d+)?)\s*[,\s]\s*([\+\-]?\d+(?:\.\d+)?)$";
            var match = Regex.Match(value, regStr);
            // InvariantCulture makes '.' the decimal separator whatever the user's locale is.
            if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double latitude) &&
                double.TryParse(match.Groups[2].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double longitude))
            {
                return new Location(latitude, longitude);
            }
            return null;
        }

        private static Location TryParseSuffixed(string value)
        {
            // Matches unsigned numbers, each followed by an optional degree sign and a single word
            // character used as the hemisphere letter, for example "33.9°S,151.2°E".
            const string regStr = @"^(\d+(?:\.\d+)?)\s*°?\s*(\w)\s*[,\s]\s*(\d+(?:\.\d+)?)\s*°?\s*(\w)$";
            var match = Regex.Match(value, regStr);
            if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double latitude) &&
                double.TryParse(match.Groups[3].Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double longitude))
            {
                // Only N (any case) keeps latitude positive, and only E (any case) keeps longitude
                // positive. Every other letter negates. Tracing "33.9S,151.2E" gives (-33.9,
                // 151.2).
                int lat_sign = match.Groups[2].Value.Equals("N", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                int lon_sign = match.Groups[4].Value.Equals("E", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                return new Location(latitude * lat_sign, longitude * lon_sign);
            }
            return null;
        }
    }
}
