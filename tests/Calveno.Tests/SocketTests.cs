/*
 * Runs the SocketIO component against socket.io servers on the loopback address: a node script
 * found by walking up from the test output directory, and a websocket-sharp server that never
 * answers pings. The Lua table Net is bound to each socket and receives every event through
 * BindMessage, which prints it, so the tests read events, acks and link status back from the log.
 * Replies arrive asynchronously, so each check polls: RunUntil runs engine frames, while Wait only
 * sleeps and suits the paused engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Calveno.Lua;
using UnityEngine;
using WebSocketSharp.Server;
using Xunit;
using Socket = Calveno.Net.SocketIO;

namespace Calveno.Tests
{
    /// <summary>SocketIO against the socket server stand-in (stubs/socketio-server) on 127.0.0.1.</summary>
    public class SocketTests : LuaTest
    {
        /// <summary>
        /// The node process, kept so Dispose can kill it.
        /// </summary>
        Process _server;

        /// <summary>
        /// Climbs parent directories until it sees the server script, starts node there with
        /// argument 0, and reads the port as the second space-separated word of the server's first
        /// output line; the URL asks for Engine.IO protocol 3 over websocket.
        /// </summary>
        string StartServer()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "socketio-server", "server.js")))
            {
                dir = dir.Parent;
            }
            _server = Process.Start(new ProcessStartInfo("node", "server.js 0")
            {
                WorkingDirectory = Path.Combine(dir.FullName, "stubs", "socketio-server"),
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            string port = _server.StandardOutput.ReadLine().Split(' ')[1];
            return "ws://127.0.0.1:" + port + "/socket.io/?EIO=3&transport=websocket";
        }

        /// <summary>
        /// Kills the server only when one was started and is still running, then lets the base test
        /// clean up.
        /// </summary>
        public override void Dispose()
        {
            if (_server != null && !_server.HasExited)
            {
                _server.Kill();
            }
            base.Dispose();
        }

        /// <summary>
        /// Connect is called twice in one print and the test expects true then false, so a second
        /// Connect is refused; burst acks only bump acked, letting the test count all 20 callbacks.
        /// </summary>
        const string Net = @"
local M = { acked = 0 }
function M:BindMessage(data) print('msg', data) return 0 end
function M:OnDestroy() print('socket destroy') end
function M:Open(url)
    self.socket = CS.Calveno.Net.SocketIO.newInstance('sock', nil)
    self.socket:BindLua(self)
    self.socket.pingInterval = 0.3
    print('connect', self.socket:Connect(url), self.socket:Connect(url))
end
function M:Send()
    local socket = self.socket
    socket:Emit('plain')
    socket:Emit('withData', '{""a"":1}')
    socket:Emit('askEmpty', function(r) print('ack', r) end)
    socket:Emit('ask', '{""x"":2}', function(r) print('ack', r) end)
    -- the server may answer before Emit returns
    for i = 1, 20 do socket:Emit('burst', function() self.acked = self.acked + 1 end) end
end
return M";

        /// <summary>
        /// Lines printed as ack plus a tab, with those 4 leading characters cut off, leaving the
        /// ack payload.
        /// </summary>
        List<string> Acks => Lines("ack\t").Select(l => l.Substring(4)).ToList();

        /// <summary>
        /// Polls every 20 ms by wall clock without running frames, and checks once more after the
        /// deadline so a condition met at the last moment still counts.
        /// </summary>
        static bool Wait(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            return done();
        }

        [Fact]
        public void ConnectEmitAckPingPauseAndClose()
        {
            string url = StartServer();
            var script = Script("net", Net);
            script.CallLuaFunction("Open", url);
            var socket = script.luaInstance.Get<Socket>("socket");
            Assert.Equal("Boot", socket.transform.parent.name);
            Assert.Contains("connect\ttrue\tfalse", Log);
            // "connect" (the socket seen open) and "open" (the server's packet) may come in either order
            Assert.True(Engine.RunUntil(() => Log.Contains("msg\t[\"connect\"]") && Log.Contains("msg\t[\"open\"]"), 5));
            Assert.NotNull(socket.sid);

            script.CallLuaFunction("Send", null);
            // the server echoes each event back; events reach Lua one per frame
            var echoes = new[] { "[\"plain\"]", "[\"withData\",{\"a\":1}]", "[\"askEmpty\"]", "[\"ask\",{\"x\":2}]" };
            // Waits for the two acks with data, all 20 burst acks, a goodlink report from a ping
            // answered in time, and all four echoes.
            Assert.True(Engine.RunUntil(() => Acks.Count == 2 && script.luaInstance.Get<int>("acked") == 20 && Log.Contains("goodlink") && echoes.All(e => Log.Contains("msg\t" + e)), 10));
            // askEmpty was acked with no values and ask with its object, in that order.
            Assert.Equal(new[] { "[]", "[{\"x\":2}]" }, Acks);
            Assert.InRange(socket.GetLatency(), 0, 1000);
            Assert.True(socket.LatencyStatus());

            // while paused no frames run; a thread delivers the events
            Engine.Pause(true);
            socket.Emit("paused");
            Assert.True(Wait(() => Log.Contains("msg\t[\"paused\"]")));
            // Close ends the queue thread's loop, so resuming aborts no thread that is ending
            // (Mono on arm64 can crash when an abort meets a thread on its way out)
            socket.Close();
            Thread.Sleep(200);
            Engine.Pause(false);

            // after the disconnect packets the server no longer answers this socket
            socket.Emit("afterClose");
            // Runs frames for half of RunUntil's time unit with a condition that never holds,
            // leaving time for any reply.
            Engine.RunUntil(() => false, 0.5f);
            Assert.DoesNotContain("afterClose", Log);
            // Destroy takes effect at the end of the frame, so one frame runs the Lua OnDestroy;
            // no ack arrived after closing.
            UnityEngine.Object.Destroy(socket.gameObject);
            Engine.Frame();
            Assert.Contains("socket destroy", Log);
            Assert.Equal(2, Acks.Count);
        }

        [Fact]
        public void OfflineConnectAndEmitsDoNothing()
        {
            Module("net", Net);
            string url = StartServer();
            // With no network Connect returns false at once, and the refused socket's object is
            // gone by the next frame.
            Application.internetReachability = NetworkReachability.NotReachable;
            var refused = Socket.newInstance("refused", null);
            Assert.False(refused.Connect(url));
            Engine.Frame();
            Assert.True(refused == null);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            var socket = Socket.newInstance("sock", null);
            socket.BindLua(XLuaManager.Instance.CreateLuaClass("net"));
            socket.Connect(url);
            Assert.True(Engine.RunUntil(() => Log.Contains("msg\t[\"connect\"]"), 5));
            // Losing the network after connecting makes the socket destroy itself within 70
            // frames; afterwards its link status is false and an Emit sends nothing.
            Application.internetReachability = NetworkReachability.NotReachable;
            Engine.Frames(70);
            Assert.True(socket == null);
            Assert.False(socket.LatencyStatus());
            socket.Emit("late");
            Thread.Sleep(300);
            Assert.DoesNotContain("late", Log);
        }

        /// <summary>
        /// Answers a new client with an Engine.IO open packet and a socket.io connect packet, then
        /// stays silent, so no ping ever gets its pong.
        /// </summary>
        class Silent : WebSocketBehavior
        {
            protected override void OnOpen()
            {
                Send("0{\"sid\":\"silent\"}");
                Send("40");
            }
        }

        [Fact]
        public void APingWithoutPongIsABadLinkNotAGoodOne()
        {
            Module("net", Net);
            // A websocket-sharp server on a free loopback port serves Silent at the socket.io
            // path.
            var server = new WebSocketServer(System.Net.IPAddress.Loopback, HttpTests.FreePort(), false);
            server.AddWebSocketService<Silent>("/socket.io/");
            server.Start();
            try
            {
                var socket = Socket.newInstance("sock", null);
                socket.BindLua(XLuaManager.Instance.CreateLuaClass("net"));
                // With pings every 0.2 and a timeout of 0.6, the missing pong closes the link well
                // within the 12 allowed.
                socket.pingInterval = 0.2f;
                socket.pingTimeout = 0.6f;
                socket.Connect("ws://127.0.0.1:" + server.Port + "/socket.io/?EIO=3&transport=websocket");
                Assert.True(Engine.RunUntil(() => Log.Contains("msg\t[\"close\"]"), 12));
                // websocket-sharp refuses a send on the closed connection; the socket logs it
                socket.Emit("late");
                Assert.Contains("msg\t[\"badlink\"]", Log);
                Assert.DoesNotContain("goodlink", Log);
            }
            finally
            {
                // Stops the server even when an assertion fails.
                server.Stop();
            }
        }
    }
}
