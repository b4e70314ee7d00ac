// Stand-in for the web servers iep_app calls: the zone manager (wallpaper and video lists,
// covers, images, likes) and the telemetry server (/admin/statistic/*). It answers exactly
// those requests from the data folder beside it, on 127.0.0.1 at the port given on the
// command line:
//     dotnet zone_server.dll PORT
// Paging, search, language filter and hot counts are computed from the data; likes are kept
// while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace zone_server
{
    public static class Program
    {
        private static JsonArray wallpapers;
        private static JsonArray videos;
        private static string files;

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            wallpapers = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "wallpapers.json"))).AsArray();
            videos = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "videos.json"))).AsArray();
            files = Path.Combine(data, "files");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"zone_server listening on http://127.0.0.1:{port}/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (ObjectDisposedException)
                {
                    // The listener has answered this request itself (e.g. 411 Length Required).
                }
                catch (Exception e)
                {
                    Reply(context, 500, new JsonObject { ["code"] = 500, ["msg"] = e.Message });
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string base_address = $"http://{request.Url.Authority}";
            if (request.HttpMethod == "GET" && path == "/admin/wallpaper/clientList")
            {
                Reply(context, 200, Page(request, wallpapers, w => true, w => new JsonObject
                {
                    ["id"] = w["id"].GetValue<string>(),
                    ["wallpaperTitle"] = w["title"].GetValue<string>(),
                    ["hot"] = w["hot"].GetValue<double>(),
                    ["wallpaperCover"] = base_address + "/files/" + w["cover"].GetValue<string>(),
                    ["wallpaperAddress"] = base_address + "/files/" + w["file"].GetValue<string>(),
                }));
            }
            else if (request.HttpMethod == "GET" && path == "/admin/video/clientList")
            {
                string title = request.QueryString["videoTitle"] ?? "";
                string language = request.QueryString["videoLanguage"] ?? "";
                Reply(context, 200, Page(request, videos,
                    v => v["title"].GetValue<string>().Contains(title, StringComparison.OrdinalIgnoreCase)
                        && (language == "" || v["language"].GetValue<string>() == language),
                    v => new JsonObject
                    {
                        ["id"] = v["id"].GetValue<string>(),
                        ["videoTitle"] = v["title"].GetValue<string>(),
                        ["createTime"] = v["createTime"].GetValue<string>(),
                        ["hot"] = v["hot"].GetValue<double>(),
                        ["videoCover"] = base_address + "/files/" + v["cover"].GetValue<string>(),
                        ["videoAddress"] = base_address + "/files/" + v["file"].GetValue<string>(),
                    }));
            }
            else if (request.HttpMethod == "POST" && (path == "/admin/wallpaper/addHot" || path == "/admin/video/addHot"))
            {
                JsonArray items = path.StartsWith("/admin/wallpaper/") ? wallpapers : videos;
                JsonNode item;
                lock (items)
                {
                    item = items.FirstOrDefault(i => i["id"].GetValue<string>() == request.QueryString["id"]);
                    if (item != null)
                        item["hot"] = item["hot"].GetValue<double>() + 1;
                }
                Reply(context, 200, new JsonObject { ["code"] = item == null ? 404 : 200 });
            }
            else if (request.HttpMethod == "POST" && path.StartsWith("/admin/statistic/") && !string.IsNullOrEmpty(request.QueryString["mac"]))
            {
                Reply(context, 200, new JsonObject { ["code"] = 200 });
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/files/") && File.Exists(Path.Combine(files, Path.GetFileName(path))))
            {
                byte[] body = File.ReadAllBytes(Path.Combine(files, Path.GetFileName(path)));
                context.Response.ContentType = path.EndsWith(".html") ? "text/html" : path.EndsWith(".png") ? "image/png" : "application/octet-stream";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            else
            {
                Reply(context, 404, new JsonObject { ["code"] = 404 });
            }
        }

        /// <summary>
        /// One page (pageSize, 1-based pageNum) of the items that pass the filter, with the total
        /// count of those items.
        /// </summary>
        private static JsonObject Page(HttpListenerRequest request, JsonArray items, Func<JsonNode, bool> filter, Func<JsonNode, JsonObject> row)
        {
            int size = int.Parse(request.QueryString["pageSize"] ?? "10");
            int number = int.Parse(request.QueryString["pageNum"] ?? "1");
            if (size < 1 || number < 1)
                return new JsonObject { ["code"] = 400, ["msg"] = "pageSize and pageNum start at 1" };
            lock (items)
            {
                List<JsonNode> found = items.Where(filter).ToList();
                return new JsonObject
                {
                    ["code"] = 200,
                    ["total"] = found.Count,
                    ["rows"] = new JsonArray(found.Skip((number - 1) * size).Take(size).Select(i => (JsonNode)row(i)).ToArray()),
                };
            }
        }

        private static void Reply(HttpListenerContext context, int status, JsonObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
