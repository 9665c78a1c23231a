// Stand-in for the game's gallery server, which is not this program's to have: a small HTTP
// server on 127.0.0.1 that keeps what is posted (crafts with their design and thumbnail),
// downloads, bookmarks, and the secret reward codes its operator adds. Answers are JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public class GalleryServer : IAsyncDisposable
{
    class Craft
    {
        public Dictionary<string, object> fields = new Dictionary<string, object>();
        public byte[] content = new byte[0], thumbnail = new byte[0];
        public string udid = "";
        public int downloads;
    }

    readonly WebApplication app;
    readonly object gate = new object();
    readonly List<Craft> crafts = new List<Craft>();
    readonly HashSet<(string udid, string id)> bookmarks = new HashSet<(string, string)>();
    readonly Dictionary<string, (long money, long gold)> codes = new Dictionary<string, (long, long)>();
    readonly HashSet<(string udid, string code)> received = new HashSet<(string, string)>();

    public string Address { get; private set; }

    /// <summary>Serves on the address given, an http address on this machine.</summary>
    public GalleryServer(string address)
    {
        Address = address.TrimEnd('/');
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(Address);
        app = builder.Build();
        app.MapGet("/api/craft/data/list/new", (HttpRequest r) => List(r, Newest()));
        app.MapGet("/api/craft/data/list/hot", (HttpRequest r) => List(r, Newest().OrderByDescending(c => c.downloads + Bookmarks(c))));
        app.MapGet("/api/craft/data/list/udid", (HttpRequest r) => List(r, Newest().Where(c => c.udid == r.Query["udid"])));
        app.MapGet("/api/craft/bookmark/list", (HttpRequest r) => List(r, Newest().Where(c => bookmarks.Contains((r.Query["udid"], Id(c))))));
        app.MapGet("/api/craft/data/one", (HttpRequest r) =>
        {
            var craft = Find(r.Query["craft_id"].ToString().Length > 0 ? r.Query["craft_id"] : r.Query["id"]);
            return craft == null ? Results.NotFound() : Results.Json(new Dictionary<string, object> { { "item", Item(craft) } });
        });
        app.MapGet("/api/craft/content/{id}", (string id) => Find(id) is Craft c ? Results.Bytes(c.content, "application/octet-stream") : Results.NotFound());
        app.MapGet("/api/craft/thumbnail/{id}", (string id) => Find(id) is Craft c ? Results.Bytes(c.thumbnail, "image/jpeg") : Results.NotFound());
        app.MapPost("/api/craft/data/add", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var craft = new Craft { udid = form["udid"] };
            foreach (var field in form) craft.fields[field.Key] = field.Value.ToString();
            foreach (var file in form.Files)
            {
                var data = new MemoryStream();
                await file.CopyToAsync(data);
                if (file.Name == "content") craft.content = data.ToArray();
                if (file.Name == "thumbnail") craft.thumbnail = data.ToArray();
            }
            if (craft.content.Length == 0 || string.IsNullOrEmpty(form["title"])) return Results.BadRequest();
            lock (gate) { crafts.Add(craft); craft.fields["id"] = crafts.Count.ToString(); }
            return Results.Json(new Dictionary<string, object> { { "id", Id(craft) } });
        });
        app.MapPost("/api/craft/download/add", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var craft = Find(form["craft_id"]);
            if (craft == null) return Results.NotFound();
            lock (gate) craft.downloads++;
            return Results.Json(new Dictionary<string, object>());
        });
        app.MapGet("/api/craft/bookmark/has", (HttpRequest r) =>
            bookmarks.Contains((r.Query["udid"], r.Query["craft_id"])) ? Results.Json(new Dictionary<string, object>()) : Results.NotFound());
        app.MapPost("/api/craft/bookmark/add", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            if (Find(form["craft_id"]) == null) return Results.NotFound();
            lock (gate) bookmarks.Add((form["udid"], form["craft_id"]));
            return Results.Json(new Dictionary<string, object>());
        });
        app.MapPost("/api/craft/bookmark/delete", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            bool removed;
            lock (gate) removed = bookmarks.Remove((form["udid"], form["craft_id"]));
            return removed ? Results.Json(new Dictionary<string, object>()) : Results.NotFound();
        });
        app.MapPost("/api/secret/reward/receive", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            string code = form["code"], udid = form["udid"];
            lock (gate)
            {
                if (!codes.TryGetValue(code, out var reward) || !received.Add((udid, code))) return Results.NotFound();
                return Results.Json(new Dictionary<string, object> { { "moneyAmount", reward.money }, { "goldAmount", reward.gold } });
            }
        });
    }

    public Task StartAsync() { return app.StartAsync(); }

    /// <summary>Starts a server on the address in GALLERY_SERVER (default http://localhost:8080), with
    /// the reward codes in GALLERY_CODES: "CODE=COINS:GEMS,..." as players type them (the game
    /// sends a code without its "sr_" prefix).</summary>
    public static GalleryServer Start()
    {
        var server = new GalleryServer(Environment.GetEnvironmentVariable("GALLERY_SERVER") ?? "http://localhost:8080");
        foreach (var entry in (Environment.GetEnvironmentVariable("GALLERY_CODES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var code = entry.Split('=');
            var reward = code[1].Split(':');
            server.AddSecretReward(code[0].StartsWith("sr_") ? code[0].Substring(3) : code[0], long.Parse(reward[0]), long.Parse(reward[1]));
        }
        server.StartAsync().Wait();
        return server;
    }

    /// <summary>The operator's part: a code that gives coins and gems once to each player.</summary>
    public void AddSecretReward(string code, long money, long gold) { lock (gate) codes[code] = (money, gold); }

    public ValueTask DisposeAsync() { return app.DisposeAsync(); }

    /// <summary>The crafts, the last posted first.</summary>
    IEnumerable<Craft> Newest() { return Enumerable.Reverse(crafts); }

    string Id(Craft c) { return (string)c.fields["id"]; }

    Craft Find(string id) { lock (gate) return crafts.FirstOrDefault(c => Id(c) == id); }

    int Bookmarks(Craft c) { return bookmarks.Count(b => b.id == Id(c)); }

    /// <summary>A page of a list: count items from the cursor (an offset), and the next cursor.</summary>
    IResult List(HttpRequest r, IEnumerable<Craft> all)
    {
        List<Craft> list;
        lock (gate) list = all.ToList();
        int.TryParse(r.Query["count"], out var count);
        int.TryParse(r.Query["cursor"], out var offset);
        if (count <= 0) count = 20;
        var page = list.Skip(offset).Take(count).Select(Item).ToList();
        bool hasNext = offset + count < list.Count;
        return Results.Json(new Dictionary<string, object> { { "items", page }, { "hasNext", hasNext }, { "cursor", hasNext ? (offset + count).ToString() : "" } });
    }

    Dictionary<string, object> Item(Craft c)
    {
        string F(string name) { return c.fields.TryGetValue(name, out var v) ? (string)v : ""; }
        float N(string name) { float.TryParse(F(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v); return v; }
        return new Dictionary<string, object>
        {
            { "id", Id(c) }, { "title", F("title") }, { "description", F("description") },
            { "thumbnailUrl", Address + "/api/craft/thumbnail/" + Id(c) }, { "contentUrl", Address + "/api/craft/content/" + Id(c) },
            { "url", Address + "/craft/" + Id(c) }, { "appVersion", F("app_version").Length > 0 ? F("app_version") : "1.0" },
            { "costMoney", (long)N("cost_money") }, { "costGold", (long)N("cost_gold") },
            { "totalBookmarks", Bookmarks(c) }, { "totalDownloads", c.downloads },
            { "weight", N("weight") }, { "length", N("length") }, { "width", N("width") }, { "height", N("height") },
            { "offense", N("offense") }, { "defense", N("defense") }, { "toughness", N("toughness") },
            { "thrust", N("thrust") }, { "output", N("output") },
            { "isSale", F("is_sale") != "0" }, { "isDeleted", false },
        };
    }
}
