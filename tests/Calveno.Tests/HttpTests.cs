/*
 * Runs the Net Http client against a real HttpListener on a free loopback port, both from C# and
 * from a Lua script. The server thread hands each request to the thread pool, so a slow path never
 * holds up the others. It echoes the method, path with query, X-Test header and body. Callbacks
 * record status, text and message into lists and assert they run on the test's thread, and the
 * tests wait on them with Engine.RunUntil. Coverage includes query, header and form encoding,
 * global params, group ordering, HTTP and connection errors, texture and file downloads with
 * progress, and losing reachability mid-request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calveno.Net;
using UnityEngine;
using Xunit;

namespace Calveno.Tests
{
    /// <summary>Requests against an HttpListener on 127.0.0.1 that echoes what it received.</summary>
    public class HttpTests : LuaTest
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _base;
        readonly byte[] _png = new Texture2D(8, 4).EncodeToPNG();
        readonly byte[] _file = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();

        internal static int FreePort()
        {
            // Binding port 0 lets the OS pick a free port, which is read back and released for the
            // listener to use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public HttpTests()
        {
            _base = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(_base);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "calveno-http-" + Guid.NewGuid().ToString("N"));
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    // GetContext throws once Dispose closes the listener, and that ends this
                    // thread.
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            byte[] body;
            // /slowest sleeps 3 s, longer than the offline test waits. Other /slow paths sleep 400
            // ms, so a group's first request finishes after requests in other groups.
            if (path.StartsWith("/slow"))
            {
                Thread.Sleep(path == "/slowest" ? 3000 : 400);
            }
            if (path == "/missing")
            {
                ctx.Response.StatusCode = 404;
                body = new byte[0];
            }
            else if (path == "/image.png")
            {
                body = _png;
            }
            else if (path == "/data.bin")
            {
                body = _file;
            }
            else
            {
                string received = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // The echo is the method, path with query, X-Test value and body, separated by
                // spaces, so a missing header leaves two spaces.
                body = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + ctx.Request.Headers["X-Test"] + " " + received);
            }
            ctx.Response.ContentLength64 = body.Length;
            // A HEAD request still gets the Content-Length but no body.
            if (ctx.Request.HttpMethod != "HEAD")
            {
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            ctx.Response.Close();
        }

        public override void Dispose()
        {
            _listener.Close();
            base.Dispose();
        }

        List<HttpResponse> _responses = new List<HttpResponse>();

        Action<HttpResponse> Keep(List<string> into, string name = null) => r =>
        {
            // This compares against the thread that built the test, so a callback raised on a
            // worker thread fails the test.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, _mainThread);
            into.Add((name ?? "") + r.status + "|" + r.text + "|" + r.message);
            _responses.Add(r);
        };

        readonly int _mainThread = Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Send fires a GET, a form POST and a POST with bytes. Queue puts a slow and a fast
        /// request in group g and one in h, then requests a 404 and an unreachable port. Each
        /// callback appends its name, status, text and message to got.
        /// </summary>
        const string Client = @"
local M = { got = {} }
local Http = CS.Calveno.Net.Http
local function keep(name)
    return function(r)
        M.got[#M.got + 1] = name .. r.status .. '|' .. (r.text or '') .. '|' .. (r.message or '')
        if name == 'get' then print('get data', r.success, CS.System.Text.Encoding.UTF8:GetString(r.data) == r.text) end
    end
end
function M:Send(base)
    Http.AddHttpParams('token', 't1')
    Http.Get(base .. 'echo?x=1'):AddQuery('a', 2):AddQuery('b', 'c d&e=f#g'):SetHeader('X-Test', 'yes'):Get(keep('get'))
    local post = Http.Post(base .. 'echo')
    post.group = 'post'
    post:AddBody('name', 'bob'):AddBody('n', 1.5):AddBody('token', 'own'):AddBody('ok', true):Post(keep('post'))
    Http.Post(base .. 'echo'):AddBody('bin', CS.System.Text.Encoding.UTF8:GetBytes('AB')):AddQuery('q', 1):Post(keep('bin'))
end
function M:Queue(base)
    for _, r in ipairs({ { 'slow', 'g' }, { 'echo', 'g', 'next' }, { 'echo', 'h', 'other' } }) do
        local request = Http.Get(base .. r[1])
        request.group = r[2]
        request:Start(keep(r[3] or r[1]))
    end
    Http.Get(base .. 'missing'):Get(keep('missing'))
    -- nothing listens on port 1
    Http.Request('GET', 'http://127.0.0.1:1/'):Start(keep('down'))
end
return M";

        /// <summary>What the script's callbacks kept, in the order they ran.</summary>
        static List<string> Got(Calveno.UI.LuaMonoBehaviour script)
        {
            // Reads the Lua array from index 1 until an entry is missing, so the entries come back
            // in callback order.
            var kept = script.luaInstance.Get<XLua.LuaTable>("got");
            var got = new List<string>();
            while (true)
            {
                kept.Get(got.Count + 1, out string entry);
                if (entry == null)
                {
                    return got;
                }
                got.Add(entry);
            }
        }

        [Fact]
        public void GetPostHeadersGroupsAndErrors()
        {
            var script = Script("client", Client);
            script.CallLuaFunction("Send", _base);
            Assert.True(Engine.RunUntil(() => Got(script).Count == 3, 10));

            var got = Got(script);
            // Sorting orders the entries as bin, get, post, and the indexes below rely on that
            // order.
            got.Sort();
            // Status 0 with an empty message is success. The added query values follow the URL's
            // own, b is percent-encoded, and the global token t1 comes last.
            Assert.Equal("get0|GET /echo?x=1&a=2&b=c%20d%26e%3Df%23g&token=t1 yes |", got[1]);
            Assert.Contains("get data\ttrue\ttrue", Log);
            // The request's own token field appears as token=own in the form body, and true is
            // written as True.
            Assert.Contains("name=bob&n=1.5&token=own&ok=True", got[2]);
            Assert.Contains("POST /echo?q=1", got[0]);
            // A byte value turns the body into multipart parts, and the global token then appears
            // as its own part holding t1.
            Assert.Contains("name=\"bin\"", got[0]);
            Assert.Contains("AB", got[0]);
            Assert.Contains("name=\"token\"\r\n\r\nt1", got[0]);

            // pooled requests come back in the default group
            Assert.All(Enumerable.Range(0, 3).Select(i => Http.Get(_base + "echo")), r => Assert.Equal("def", r.group));

            script.CallLuaFunction("Queue", _base);
            Assert.True(Engine.RunUntil(() => Got(script).Count == 8, 10));
            // Skipping the three Send entries leaves the five Queue ones. Other (group h) finishes
            // before slow, and next waits for slow because requests in one group run in order.
            got = Got(script).Skip(3).ToList();
            Assert.True(got.IndexOf(got.First(g => g.StartsWith("other"))) < got.IndexOf(got.First(g => g.StartsWith("slow"))));
            Assert.True(got.IndexOf(got.First(g => g.StartsWith("slow"))) < got.IndexOf(got.First(g => g.StartsWith("next"))));
            // Failures report status -1 with empty text, and the HTTP error code goes into the
            // message.
            Assert.StartsWith("missing-1||", got.First(g => g.StartsWith("missing")));
            Assert.Contains("code = 404", got.First(g => g.StartsWith("missing")));
            Assert.StartsWith("down-1||", got.First(g => g.StartsWith("down")));
        }

        [Fact]
        public void TexturesFilesAndGoingOffline()
        {
            var got = new List<string>();
            var texture = Http.Get(_base + "image.png");
            texture.dataType = HttpDataType.TEXTURE;
            texture.Get(Keep(got));
            string target = Path.Combine(Application.persistentDataPath, "copy.bin");
            var progress = new List<float>();
            var file = Http.Get(_base + "data.bin");
            file.dataType = HttpDataType.DOWNLOAD_FILE;
            file.group = "file";
            // progress reports and the completion share one response, read when each callback runs;
            // status 0 is the completion, which comes once the file is closed
            long fileStatus = 1;
            // fileStatus starts at 1 so the wait below cannot pass before the completion call.
            file.AddBody("path", target).AddBody("progress", true).Get(r => { progress.Add(r.progress); fileStatus = r.status; });
            var plain = Http.Get(_base + "data.bin");
            plain.dataType = HttpDataType.DOWNLOAD_FILE;
            plain.group = "plain";
            plain.Get(Keep(got));
            Assert.True(Engine.RunUntil(() => got.Count == 2 && fileStatus == 0, 10));

            var sprite = (Sprite)_responses.First(r => r.data is Sprite).data;
            Assert.Equal(new Rect(0, 0, 8, 4), sprite.rect);
            Assert.Equal(_file, File.ReadAllBytes(target));
            Assert.Equal(1, progress.Last());
            // The path body field chose the first target. Without it, the plain download lands
            // under persistentDataPath, named after the URL's file.
            Assert.Equal(_file, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "data.bin")));
            Assert.Equal(2, Http.NetworkStatus);

            got.Clear();
            var slow = Http.Get(_base + "slowest");
            slow.group = "g";
            slow.Get(Keep(got, "slow"));
            var queued = Http.Get(_base + "echo");
            queued.group = "g";
            queued.Get(Keep(got, "queued"));
            // One frame starts both requests before reachability drops. Slow then fails within 3
            // s, before the server's 3 s sleep ends, while queued stays waiting in group g.
            Engine.Frame();
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.True(Engine.RunUntil(() => got.Count == 1, 3));
            Assert.Equal("slow-1||Cannot connect to destination host", got[0]);
            Assert.Equal(0, Http.NetworkStatus);
            // back online, the group runs the request that waited behind the failed one
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            Assert.True(Engine.RunUntil(() => got.Count == 2, 5));
            Assert.StartsWith("queued0|GET /echo", got[1]);
        }
    }
}
