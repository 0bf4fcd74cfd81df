// Stand-in for the game's server (not the real one): an HttpListener on loopback that answers the
// paths ServerApiManager calls, in the shapes it parses ({"RT":"OK","DT":...}, errors
// {"RT":"ERR","code":n}), keeping in memory what it is sent. It also serves the MIDI files of its
// own folder (/files/...) and a page linking them, standing in for the download sites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// Start opens the listener and hands it to a background thread whose loop serves one request at a
/// time, answering 500 with the exception text when handling throws. Each request is first logged
/// in Requests, then its query and any form body are merged, with body values winning. Paths under
/// /files/ are read from disk; every other path is routed by its last segment to Answer, under the
/// same lock that guards Requests. Score boards are keyed by sno, or by skey for the paths
/// beginning with 2, and keep one best record per u_id. The custom list starts with the three
/// entries added by Register.
/// </summary>
public class GameServer
{
    class Record { public string uid, nick, cc; public long score; public int star, level, speed; }
    class Custom { public string skey, md5, dikey, sname, url, fname; public int dur, like, unlike; public double nsec; }

    readonly HttpListener listener = new HttpListener();
    readonly string prefix, filesDir;
    readonly object gate = new object();
    readonly Dictionary<string, Dictionary<string, Record>> scores = new Dictionary<string, Dictionary<string, Record>>();
    readonly List<Custom> customs = new List<Custom>();
    readonly List<Dictionary<string, object>> rcmd = new List<Dictionary<string, object>>();
    int nextKey = 1001;

    /// <summary>Every request, one line each: "path?query".</summary>
    public readonly List<string> Requests = new List<string>();

    public GameServer(string prefix, string filesDir)
    {
        this.prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
        this.filesDir = filesDir;
        listener.Prefixes.Add(this.prefix);
        string site = this.prefix.TrimEnd('/');
        rcmd.Add(Song(101, "Traditional-London Bridge", "ロンドン橋", "런던 브리지", 35, 0.27, site + "/files/server101.mid", 1, 0, 0));
        rcmd.Add(Song(102, "Traditional-Row Row Row Your Boat", "こげこげボート", "노를 저어라", 29, 0.3, site + "/files/server102.mid", 1, 2, 300));
        Register(site + "/files/", site + "/files/found1.mid", "Jingle Bells", File(filesDir, "found1.mid"), 30, 0.23, 5, 1);
        Register(site + "/files/", site + "/files/found2.mid", "Amazing Grace", File(filesDir, "found2.mid"), 34, 0.33, 3, 0);
        Register(site + "/files/", site + "/files/gone.mid", "Lost Song", Encoding.ASCII.GetBytes("gone"), 30, 0.25, 1, 2);
    }

    static byte[] File(string dir, string name) { return System.IO.File.ReadAllBytes(Path.Combine(dir, name)); }

    static Dictionary<string, object> Song(int no, string en, string ja, string ko, int dur, double nsec, string url, int lv, int priceType, int price)
    {
        return new Dictionary<string, object>
        {
            { "no", no }, { "titles", new Dictionary<string, string> { { "en", en }, { "ja", ja }, { "ko", ko } } }, { "dur", dur },
            { "nsec", nsec }, { "dn_url", new[] { url } }, { "lv", lv }, { "price_t", priceType }, { "price_v", price },
        };
    }

    public void Start()
    {
        listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
    }

    void Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            try { Handle(ctx); }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
                catch (Exception) { }
            }
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        lock (gate) Requests.Add(path + ctx.Request.Url.Query);
        Dictionary<string, string> q = Query(ctx.Request.Url.Query);
        if (ctx.Request.HasEntityBody)
            using (StreamReader r = new StreamReader(ctx.Request.InputStream)) foreach (var kv in Query("?" + r.ReadToEnd())) q[kv.Key] = kv.Value;

        if (path == "/" || path.StartsWith("/files/"))
        {
            string name = path == "/" || path == "/files/" ? "index.html" : Path.GetFileName(path);
            string file = Path.Combine(filesDir, name);
            if (!System.IO.File.Exists(file)) { Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found")); return; }
            Send(ctx, 200, name.EndsWith(".html") ? "text/html" : "audio/midi", System.IO.File.ReadAllBytes(file));
            return;
        }

        string api = path.TrimEnd('/').Split('/').Last();
        object dt;
        lock (gate) dt = Answer(api, q);
        Send(ctx, 200, "application/json", Encoding.UTF8.GetBytes(dt is int code
            ? JsonSerializer.Serialize(new Dictionary<string, object> { { "RT", "ERR" }, { "code", code } })
            : JsonSerializer.Serialize(new Dictionary<string, object> { { "RT", "OK" }, { "DT", dt } })));
    }

    /// <summary>The DT of an answer, or an int error code.</summary>
    object Answer(string api, Dictionary<string, string> q)
    {
        switch (api)
        {
            case "rcmd": return rcmd;
            case "stats": return new Dictionary<string, object>();
            case "get_rk_from_score":
            case "2get_rk_from_score":
                {
                    Dictionary<string, Record> board = Board(api, q);
                    long score = Long(q, "score");
                    return new Dictionary<string, object> { { "my_rk", Rank(1 + board.Values.Count(r => r.score > score), board.Count + 1, 0) } };
                }
            case "send_score":
            case "2send_score":
                {
                    Dictionary<string, Record> board = Board(api, q);
                    string uid = Str(q, "u_id");
                    long score = Long(q, "score");
                    if (!board.TryGetValue(uid, out Record best) || best.score < score)
                        board[uid] = best = new Record { uid = uid, nick = Str(q, "u_nick"), cc = Str(q, "cc"), score = score, star = (int)Long(q, "star"), level = (int)Long(q, "u_lv"), speed = (int)Long(q, "spd") };
                    long rk = 1 + board.Values.Count(r => r.uid != uid && r.score > score);
                    long rkBest = 1 + board.Values.Count(r => r.score > best.score);
                    return new Dictionary<string, object> { { "cc", Str(q, "cc") }, { "my_rk", Rank(rk, board.Count, rkBest) } };
                }
            case "get_my_rk_info":
            case "2get_my_rk_info":
            case "get_rk_list":
            case "2get_rk_list":
                {
                    Dictionary<string, object> dt = new Dictionary<string, object>();
                    if (api == "2get_my_rk_info" && Str(q, "skey") == "0")
                    {
                        Custom c = customs.FirstOrDefault(x => x.md5 == Str(q, "md5"));
                        if (c == null) return 404;
                        q["skey"] = c.skey;
                        dt["skey"] = c.skey;
                    }
                    Dictionary<string, Record> board = Board(api, q);
                    List<Record> ranked = board.Values.OrderByDescending(r => r.score).ToList();
                    Record mine;
                    board.TryGetValue(Str(q, "u_id"), out mine);
                    dt["my_info"] = Info(mine);
                    dt["my_rk"] = Rank(mine == null ? 0 : ranked.IndexOf(mine) + 1, board.Count, 0);
                    if (api.EndsWith("rk_list"))
                        dt["list"] = ranked.Skip((int)Long(q, "st")).Take((int)Long(q, "cnt")).Select(r => new Dictionary<string, object>
                        {
                            { "u_id", r.uid }, { "u_nick", r.nick }, { "cc", r.cc }, { "score", r.score }, { "star", r.star }, { "u_lv", r.level }, { "spd", r.speed },
                        }).ToList();
                    return dt;
                }
            case "dn_midi":
                {
                    Custom c = customs.FirstOrDefault(x => x.md5 == Str(q, "MD5"));
                    if (c == null)
                    {
                        c = new Custom { skey = (nextKey++).ToString(), md5 = Str(q, "MD5"), sname = Str(q, "SNAME"), url = Str(q, "URL"), fname = Str(q, "FNAME"),
                            dur = (int)Long(q, "DUR"), nsec = double.Parse(Str(q, "nsec", "0"), System.Globalization.CultureInfo.InvariantCulture), dikey = Hash(Str(q, "URL")) };
                        if (c.md5.Length == 0 || c.url.Length == 0) return 400;
                        customs.Add(c);
                    }
                    return new Dictionary<string, object> { { "skey", c.skey }, { "cc", Str(q, "CC", "xx") } };
                }
            case "custom_midi_list":
                return customs.OrderByDescending(c => c.like - c.unlike).ThenBy(c => int.Parse(c.skey))
                    .Skip((int)Long(q, "st")).Take((int)Long(q, "cnt")).Select(c => new Dictionary<string, object>
                    {
                        { "skey", c.skey }, { "md5", c.md5 }, { "dur", c.dur }, { "nsec", c.nsec }, { "like_cnt", c.like }, { "unlike_cnt", c.unlike },
                        { "dikey", c.dikey }, { "sname", c.sname }, { "url", c.url }, { "fname", c.fname },
                    }).ToList();
            case "custom_midi_vote":
                {
                    Custom c = customs.FirstOrDefault(x => x.skey == Str(q, "SKEY"));
                    if (c == null) return 404;
                    c.like = Math.Max(0, c.like + (int)Long(q, "LIKE"));
                    c.unlike = Math.Max(0, c.unlike + (int)Long(q, "UNLIKE"));
                    return new Dictionary<string, object> { { "like_cnt", c.like }, { "unlike_cnt", c.unlike } };
                }
            case "link_invalidate":
                return customs.RemoveAll(c => c.dikey == Str(q, "DIKEY")) > 0 ? (object)new Dictionary<string, object>() : 404;
            case "dn_url_list":
                return customs.GroupBy(c => c.sname).Select(g => new Dictionary<string, object> { { "sname", g.Key }, { "dn_cnt", g.Count() } }).ToList();
            default:
                return 404;
        }
    }

    void Register(string sname, string url, string fname, byte[] bytes, int dur, double nsec, int like, int unlike)
    {
        customs.Add(new Custom { skey = (nextKey++).ToString(), md5 = Md5(bytes), sname = sname, url = url, fname = fname, dur = dur, nsec = nsec, like = like, unlike = unlike, dikey = Hash(url) });
    }

    Dictionary<string, Record> Board(string api, Dictionary<string, string> q)
    {
        string key = api.StartsWith("2") ? "skey:" + Str(q, "skey") : "sno:" + Str(q, "sno");
        if (!scores.TryGetValue(key, out Dictionary<string, Record> board)) scores[key] = board = new Dictionary<string, Record>();
        return board;
    }

    static Dictionary<string, object> Rank(long rk, long all, long best) { return new Dictionary<string, object> { { "rk", rk }, { "rka", all }, { "rk_bt", best } }; }
    static Dictionary<string, object> Info(Record r)
    {
        return new Dictionary<string, object> { { "score", r == null ? 0 : r.score }, { "star", r == null ? 0 : r.star }, { "u_lv", r == null ? 0 : r.level }, { "spd", r == null ? 0 : r.speed } };
    }
    static string Md5(byte[] bytes) { return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(); }
    static string Hash(string s) { return Md5(Encoding.UTF8.GetBytes(s)); }
    static string Str(Dictionary<string, string> q, string k, string d = "") { return q.TryGetValue(k, out string v) ? v : d; }
    static long Long(Dictionary<string, string> q, string k) { return long.TryParse(Str(q, k), out long v) ? v : 0; }

    static Dictionary<string, string> Query(string query)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            d[WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
        }
        return d;
    }

    static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    public static int Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        GameServer server = new GameServer(prefix, Path.Combine(AppContext.BaseDirectory, "GameServerFiles"));
        server.Start();
        Console.WriteLine("Game server stand-in listening on " + prefix + " (the game's GAME_API_URL: " + prefix + "api/tunespiano/)");
        Console.WriteLine("Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
