// Stand-in for the game's HTTP server (the real one is not here). It answers the form posts
// NetManager makes (fields imei, action, data), per imei, on 127.0.0.1 only:
//   set                -> stores data as the device's progress, replies ok=1
//   get                -> replies the stored data exactly as sent (empty body when none)
//   everydaybonus      -> today's gift and the next 6 from a fixed 7-day cycle
//                         (ok=1&bonustype=..&bonuscount=..&nextbonustype1=..&nextbonuscount1=..);
//                         once per UTC date per device, nodata=1 after that; each gift moves one step on
//   everydaybonusreset -> starts the device's cycle again (a gift is allowed again today), ok=1
//   anything else      -> error=8 (WrongParams)
// Any host name and any path are answered, so the game reaches it through http_proxy (absolute-form
// request lines such as "POST http://admin.studio.example/api/... HTTP/1.1").
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace GameServer
{
    public sealed class GameServerStandIn : IDisposable
    {
        // The fixed cycle: (bonus type code as String_To_Room_BonusType reads it, count).
        static readonly (string Type, int Count)[] Cycle =
        {
            ("coins", 50), ("bonus1", 1), ("crystals", 1), ("coins", 100),
            ("bonus2", 1), ("bonus3", 1), ("crystals", 3),
        };

        sealed class Device { public string Progress; public int Step; public DateTime? LastGift; }

        readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        WebApplication app;

        public int Port { get; private set; }

        /// <summary>Today's date for the daily gift; defaults to the UTC date. Tests may replace it.</summary>
        public Func<DateTime> Today { get; set; } = () => DateTime.UtcNow.Date;

        /// <summary>Starts listening on 127.0.0.1:port and returns once listening.</summary>
        public static GameServerStandIn Start(int port)
        {
            var s = new GameServerStandIn { Port = port };
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());  // no logging, no host filter
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();  // no Ctrl+C/SIGTERM hooks in the caller's process
            s.app = builder.Build();
            s.app.Run(s.Handle);
            s.app.StartAsync().GetAwaiter().GetResult();
            return s;
        }

        public void Stop() { var a = app; app = null; if (a != null) { a.StopAsync().GetAwaiter().GetResult(); a.DisposeAsync().AsTask().GetAwaiter().GetResult(); } }
        public void Dispose() => Stop();

        async Task Handle(HttpContext ctx)
        {
            string reply = "error=8";
            if (HttpMethods.IsPost(ctx.Request.Method) && ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                string imei = form["imei"], action = form["action"], data = form["data"];
                if (!string.IsNullOrEmpty(imei)) lock (devices) reply = Answer(imei, action, data);
            }
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(reply);
        }

        string Answer(string imei, string action, string data)
        {
            if (!devices.TryGetValue(imei, out var d)) devices[imei] = d = new Device();
            switch (action)
            {
                case "set":
                    if (data == null) return "error=8";
                    d.Progress = data;
                    return "ok=1";
                case "get":
                    return d.Progress ?? "";
                case "everydaybonus":
                    DateTime today = Today().Date;
                    if (d.LastGift == today) return "nodata=1";
                    d.LastGift = today;
                    int step = d.Step;
                    d.Step = (step + 1) % Cycle.Length;
                    var g = Cycle[step];
                    string s = "ok=1&bonustype=" + g.Type + "&bonuscount=" + g.Count;
                    for (int i = 1; i < Cycle.Length; i++)
                    {
                        var n = Cycle[(step + i) % Cycle.Length];
                        s += "&nextbonustype" + i + "=" + n.Type + "&nextbonuscount" + i + "=" + n.Count;
                    }
                    return s;
                case "everydaybonusreset":
                    d.Step = 0;
                    d.LastGift = null;
                    return "ok=1";
                default:
                    return "error=8";
            }
        }

        sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken t) => Task.CompletedTask;
            public Task StopAsync(CancellationToken t) => Task.CompletedTask;
        }
    }

    public static class Program
    {
        // Runs until killed (not until standard input closes: started with '&', stdin may be closed at once).
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            GameServerStandIn.Start(port);
            Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
