/*
 * Tests WallPaperZoneHttp against a local zone_server process reached through IEP_ZONE_SERVER. The
 * ZoneServer fixture is created once for the class: it picks a free loopback port, starts the
 * server there and waits for the server's first output line. Each test then reads wallpaper counts
 * and pages, streams a file, posts a hot vote, or points at a closed port to check the failure
 * results.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using iep_app.Utils;
using Xunit;

namespace iep_app.Tests
{
    /// <summary>Runs stubs/zone_server on a free loopback port while the tests of this class run.</summary>
    public sealed class ZoneServer : IDisposable
    {
        public readonly string address;
        public readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
        private readonly Process process;

        public ZoneServer()
        {
            // Binding port 0 makes the OS pick a free port, which is released again so the server
            // can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.address = "http://127.0.0.1:" + port;
            // zone_server.dll is run from beside the test binaries with the port as its argument,
            // and its standard output is redirected so the next line can wait on it.
            this.process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "zone_server.dll"), port.ToString() }, RedirectStandardOutput = true });
            // Blocks until the server writes a line, so no request is sent before the server has
            // printed anything.
            this.process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Kills the process and waits for it to exit, so the server is gone once the class
            // finishes.
            this.process.Kill();
            this.process.WaitForExit();
        }
    }

    public class ZoneServerTests : IClassFixture<ZoneServer>
    {
        private readonly ZoneServer server;

        public ZoneServerTests(ZoneServer server)
        {
            this.server = server;
            // xUnit builds this class anew for each test, so this resets the address that
            // ServerDownGivesNullAndFalse overrides.
            Environment.SetEnvironmentVariable("IEP_ZONE_SERVER", server.address);
        }

        [Fact]
        public async Task WallpaperListIsCountedAndPaged()
        {
            // Six wallpapers in pages of four: page 1 holds w1 to w4, page 2 holds w5 and w6, page
            // 3 is empty, and page 0 gives null.
            Assert.Equal(6, await WallPaperZoneHttp.GetWallPaperListCountWithHttp());
            var first = await WallPaperZoneHttp.GetWallPaperListWithHttp(4, 1);
            var second = await WallPaperZoneHttp.GetWallPaperListWithHttp(4, 2);
            Assert.Equal(new[] { "w1", "w2", "w3", "w4" }, first.Select(w => w.id));
            Assert.Equal(new[] { "w5", "w6" }, second.Select(w => w.id));
            Assert.Equal("Green hills", first[0].title);
            // Wallpaper addresses are absolute and point at this server's files path.
            Assert.StartsWith(this.server.address + "/files/", first[0].wallpaper_address);
            Assert.Empty(await WallPaperZoneHttp.GetWallPaperListWithHttp(4, 3));
            Assert.Null(await WallPaperZoneHttp.GetWallPaperListWithHttp(4, 0));
        }

        [Fact]
        public async Task WallpaperStreamHoldsTheServersFileFromItsStart()
        {
            // Page size 1 with page 3 picks w3; the stream starts at position 0 and must match the
            // served file byte for byte.
            WallPaperInfo info = (await WallPaperZoneHttp.GetWallPaperListWithHttp(1, 3)).Single();
            Stream stream = await info.GetWallPaperStream();
            Assert.Equal(0, stream.Position);
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            Assert.Equal(File.ReadAllBytes(Path.Combine(this.server.data, "files", "w3.png")), copy.ToArray());
            info.StopWallpaper();
        }

        [Fact]
        public async Task AddHotIsSeenInTheNextList()
        {
            // The hot count is read before and after the post, so the check holds whatever earlier
            // tests left; an unknown id gets false.
            double before = (await WallPaperZoneHttp.GetWallPaperListWithHttp(1, 2)).Single().hot;
            Assert.True(await WallPaperZoneHttp.PostWallPaperHotWithHttp("w2"));
            Assert.Equal(before + 1, (await WallPaperZoneHttp.GetWallPaperListWithHttp(1, 2)).Single().hot);
            Assert.False(await WallPaperZoneHttp.PostWallPaperHotWithHttp("nowhere"));
        }

        [Fact]
        public async Task ServerDownGivesNullAndFalse()
        {
            // Nothing listens on a port that was taken and released again, so every call fails:
            // lists and the file fetch give null, and the post gives false.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string closed = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("IEP_ZONE_SERVER", closed);
            Assert.Null(await WallPaperZoneHttp.GetWallPaperListCountWithHttp());
            Assert.Null(await WallPaperZoneHttp.GetWallPaperListWithHttp(4, 1));
            Assert.False(await WallPaperZoneHttp.PostWallPaperHotWithHttp("w1"));
            Assert.Null(await WallPaperZoneHttp.GetWallPaperWithHttp(closed + "/files/w1.png"));
        }
    }
}
