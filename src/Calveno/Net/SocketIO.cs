/*
 * Keeps one WebSocket connection in a Unity component, wraps outgoing events as Socket.IO packets
 * through Encoder, and turns incoming packets into queued events and acknowledgement callbacks.
 * The socket callbacks and the ping thread only add work to _eventQueue and _ackQueue under their
 * locks. doQueue empties those queues, from FixedUpdate while running or from a background thread
 * while the app is paused, and passes events to the BindMessage function of a bound Lua table.
 * Connect must be called first to create the socket and start the connect thread, and the ping
 * thread starts from OnOpen. A socket close, lost network reachability or destruction ends with
 * the GameObject destroyed; OnDestroy then stops threads, detaches the socket and calls the Lua
 * table's OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SocketIO;
using UnityEngine;
using WebSocketSharp;
using XLua;
using Debug = UnityEngine.Debug;
using Exception = System.Exception;

namespace Calveno.Net
{
    /*
    SocketIO.cs 提供 Client 与 Server 端口使用 WebSocket 的连接能力，并使用 Socket.IO 协议实现 Client 与 Server 之间的包交换封装
    目前功能受接口影响，只处理字符串。
    */


    /// <summary>
    /// SocketIO 提供 Client 与 Server 端口使用 WebSocket 的连接能力，并使用 Socket.IO 协议实现 Client 与 Server 之间的包交换封装
    /// </summary>
    [CSharpCallLua]
    public class SocketIO : MonoBehaviour
    {
        #region 创建对象
        /// <summary>
        /// Without a parent, the new object is placed under a root object named Boot. That object
        /// is looked up by name, or created with DontDestroyOnLoad when none is found.
        /// </summary>
        public static SocketIO newInstance(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            SocketIO socketIO = gameObject.AddComponent<SocketIO>();
            if (parent != null)
            {
                gameObject.transform.parent = parent;
            }
            else
            {
                GameObject go = GameObject.Find("Boot");
                if (go == null)
                {
                    go = new GameObject("Boot");
                    DontDestroyOnLoad(go);
                }
                gameObject.transform.parent = go.transform;
            }
            return socketIO;
        }
        #endregion

        #region 变量属性
        /// <summary>
        /// Set by Connect and ReConnect and cleared by Close, OnError and OnDestroy. The ping loop
        /// and the paused queue loop run only while it is true. It is volatile because those
        /// threads read it.
        /// </summary>
        private volatile bool _connected;

        /// <summary>
        /// _thPinging marks a ping still waiting for its pong, and _thPong records that the pong
        /// arrived. The ping thread sets both; HandlePong changes them on the socket's message
        /// callback.
        /// </summary>
        private volatile bool _thPinging;
        private volatile bool _thPong;

        /// <summary>
        /// Holds the last value of ws.IsConnected seen by doQueue. A difference between the two is
        /// what raises connect or disconnect.
        /// </summary>
        private volatile bool _wsConnected;
        private string _nsp = "/";
        /// <summary>
        /// All three are in seconds. The ping thread reads pingInterval and pingTimeout once when
        /// it starts, so later changes don't reach a running ping thread.
        /// </summary>
        public float ackExpirationTime = 1800f;
        public float pingInterval = 10f;
        public float pingTimeout = 30f;
        [SerializeField]
        private string _url;
        /// <summary>
        /// WebSocket （服务器）网址
        /// </summary>
        public string url
        {
            get { return _url; }
        }
        private string _sid;
        /// <summary>
        /// Server 与 Client 端口的连接识别码
        /// </summary>
        public string sid
        {
            get { return _sid; }
        }

        private WebSocketSharp.WebSocket _ws;
        private Encoder _encoder;
        private Decoder _decoder;
        private Parser _parser;
        private List<Ack> _ackList;

        // 暂停时在后台处理消息队列
        private Thread _queueThread;
        // 检查 Server 连接状态
        private Thread _pingThread;
        // 官方文档建议，WS 连接工作最好放在线程中，不要放在主线程
        private Thread _connectThread;
        /// <summary>
        /// The last id given to an acknowledged emit. It is pre-incremented, so the first id is 1.
        /// </summary>
        private int _packetId;

        /// <summary>
        /// Each queue has its own lock because socket callback threads enqueue while the main or
        /// paused thread dequeues.
        /// </summary>
        private object _eventQueueLock;
        private Queue<SocketIOData> _eventQueue;
        private object _ackQueueLock;
        private Queue<Packet> _ackQueue;

        private XLua.LuaTable _luaTable;

        /// <summary>
        /// Looked up from the Lua table on first use and cached for later events.
        /// </summary>
        private BindMessageDelegate _bindMessageDelegate = null;

        /// <summary>
        /// 检查 Client 与 Server 的延时 (latency = 1/2 roundTrip)
        /// </summary>
        private DateTime _pingStart;

        /// <summary>
        /// latency 一半的roundTrip (毫秒）
        /// </summary>
        private double _latency;

        private bool _pause;
        public bool isPause { get { return _pause; } }
        /// <summary>
        /// Set by OnClose off the main thread. FixedUpdate, or a resume from pause, then destroys
        /// the object on the main thread.
        /// </summary>
        private bool _wellDestory;

        /// <summary>
        /// Seconds gathered since the last reachability check in Update.
        /// </summary>
        private float _netCheckStamp;
        private bool _net_offline;
        #endregion

        #region 构造函数
        /// <summary>
        /// The queues and locks exist from construction, before any socket callback can use them.
        /// </summary>
        public SocketIO()
        {
            _encoder = new Encoder();
            _decoder = new Decoder();
            _parser = new Parser();
            _ackList = new List<Ack>();
            _sid = null;
            _packetId = 0;

            _eventQueueLock = new object();
            _eventQueue = new Queue<SocketIOData>();
            _ackQueueLock = new object();
            _ackQueue = new Queue<Packet>();
        }
        #endregion

        #region 处理事件队列
        /// <summary>
        /// Queues a synthetic event whose data is a one-element JSON array, e.g. "open" becomes
        /// ["open"]. That is the same shape Emit gives an event with no arguments.
        /// </summary>
        private void EmitEvent(string type)
        {
            string json = string.Format("[\"{0}\"]", type);

            lock (_eventQueueLock)
            {
                _eventQueue.Enqueue (new SocketIOData(json));
            }
        }

        /// <summary>
        /// Calls BindMessage with the table as self and the event's JSON text. With no bound table
        /// or no such function the event is dropped. Exceptions from Lua are logged, not rethrown,
        /// so the queue keeps draining.
        /// </summary>
        private void EmitEvent(SocketIOData ev)
        {
            if (this._luaTable != null)
            {
                try
                {
                    if (this._bindMessageDelegate == null)
                    {
                        this._bindMessageDelegate = _luaTable.Get<BindMessageDelegate>("BindMessage");
                    }

                    if (_bindMessageDelegate != null)
                    {
                        this._bindMessageDelegate(this._luaTable, ev.data);
                        ev = null;
                    }
                }
                catch (Exception e)
                {
                    ZLog.Error(e.ToString());
                }

            }
        }
        #endregion

        #region 解码回包
        /// <summary>
        /// Stamps the namespace on the packet and sends its encoded form. Nothing is sent before
        /// Connect has created the socket.
        /// </summary>
        private void EmitPacket(Packet packet)
        {
            try
            {
                if (_ws != null)
                {
                    packet.nsp = this._nsp;
                    _ws.Send(_encoder.Encode(packet));
                }
            }
            catch (SocketIOException ex)
            {
                ZLog.Error(ex.ToString());
            }
            catch (InvalidOperationException ex)
            {
                // websocket-sharp's Send throws once the connection is no longer open, which the
                // ping thread can meet just after a close.
                ZLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Starts the ping thread only when none is running, passing the current socket. The thread
        /// clears _pingThread when it ends, so a later open can start a new one.
        /// </summary>
        private void OnOpen(object sender, EventArgs e)
        {
            if (_pingThread== null)
            {
                _pingThread = new Thread(RunPingThread);
                _pingThread.Start(_ws);
            }

        }

        /// <summary>
        /// The engine OPEN packet carries a JSON handshake. Its sid field becomes the connection id
        /// before the open event is queued.
        /// </summary>
        private void HandleOpen(Packet packet)
        {
            JsonData json = ZJson.Deserialize<JsonData>(packet.data);
            if (json != null)
            {
                this._sid = (string)json["sid"];
            }
            EmitEvent("open");
        }

        private void HandlePing()
        {
            EmitPacket(new Packet(EnginePacketType.PONG));
        }
        
        /// <summary>
        /// Latency is half the time since _pingStart, e.g. a pong after 120 ms gives 60 ms.
        /// Clearing _thPinging ends the ping thread's wait loop early.
        /// </summary>
        private void HandlePong()
        {
            _latency = DateTime.Now.Subtract(_pingStart).TotalMilliseconds * 0.5;
            _thPong = true;
            _thPinging = false;
        }

        private void HandleMessage(Packet packet)
        {
            if (packet.data == null)
            {
                return;
                    }
            // An ACK is queued only if a callback with that id is still pending. Unmatched ACKs
            // fall through and are not EVENTs, so they are dropped. _ackQueueLock also guards
            // _ackList, which the main thread changes.
            if ((packet.socketPacketType == SocketPacketType.ACK))
            {
                lock (_ackQueueLock)
                {
                    for (int i = 0; i < _ackList.Count; i++)
                    {
                        if (_ackList[i].packetId != packet.id)
                        {
                            continue;
                        }
                        _ackQueue.Enqueue(packet);
                        return;
                    }
                }
            }

            // Any other socket packet type is ignored here.
            if (packet.socketPacketType == SocketPacketType.EVENT)
            {
                SocketIOData ev = new SocketIOData(packet.data);
                lock (_eventQueueLock)
                {
                    _eventQueue.Enqueue (ev);
                }
            }
        }

        /// <summary>
        /// Runs on websocket-sharp's callback thread. Engine packet types not listed are ignored.
        /// </summary>
        private void OnMessage(object sender, MessageEventArgs e)
        {
            Packet packet = _decoder.Decode(e);
            switch (packet.enginePacketType)
            {
                case EnginePacketType.OPEN:
                    HandleOpen(packet);
                    break;
                case EnginePacketType.CLOSE:
                    EmitEvent("close");
                    break;
                case EnginePacketType.PING:
                    HandlePing();
                    break;
                case EnginePacketType.PONG:
                    HandlePong();
                    break;
                case EnginePacketType.MESSAGE:
                    HandleMessage(packet);
                    break;
            }
        }

        /// <summary>
        /// Clearing _connected also ends the ping loop and the paused queue loop.
        /// </summary>
        private void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            _connected = false;
            EmitEvent("error");
        }

        /// <summary>
        /// Only sets a flag, because Unity objects must be destroyed on the main thread.
        /// </summary>
        private void OnClose(object sender, CloseEventArgs e)
        {
            EmitEvent("close");
            _wellDestory = true;
        }
        #endregion

        #region 线程

        /// <summary>
        /// Blocks in Connect off the main thread. The outcome arrives through OnOpen, OnError or
        /// OnClose, and through IsConnected as polled by doQueue.
        /// </summary>
        private void RunConnectThread(object obj)
        {
            WebSocket ws = (WebSocket)obj;
            ws.Connect();

            if (_connectThread != null)
            {
                _connectThread = null;
            }
        }


        /// <summary>
        /// With the defaults, it pings every 10 s and waits up to 30 s for a pong. After 10 s
        /// without a reply, it queues "badlink" on every 200 ms poll. With no pong by the timeout,
        /// it closes the socket. "goodlink" is queued after each round that got a pong.
        /// </summary>
        private void RunPingThread(object obj)
        {
            WebSocket ws = (WebSocket)obj;
            int pingTimeoutLong = Mathf.FloorToInt(pingTimeout * 1000);
            int pingIntervalLong = Mathf.FloorToInt(pingInterval * 1000);
            while (_connected)
            {
                // Until doQueue has seen the socket open, this checks again every 3 s without
                // sending a ping.
                if (!_wsConnected)
                {
                    Thread.Sleep(3000);
                    continue;
                }
                _thPinging = true;
                _thPong = false;
                // Stamped before the send, so a fast pong never measures from an older stamp.
                _pingStart = DateTime.Now;
                EmitPacket(new Packet(EnginePacketType.PING));
                while (ws != null && ws.IsConnected && _thPinging && DateTime.Now.Subtract(_pingStart).TotalMilliseconds < pingTimeoutLong)
                {
                    if (DateTime.Now.Subtract(_pingStart).TotalMilliseconds > pingIntervalLong)
                    {
                        //延时出发badlink
                        this.EmitEvent("badlink");
                    }
                    Thread.Sleep(200);
                }
                // With no pong, the socket is closed. Its close event then flags this component
                // for removal through OnClose.
                if (_thPong == false && ws!= null)
                {
                    // 超时断开
                    ws.Close();
                }
                if (ws != null)
                {
                    //延时出发goodlink
                    if (_thPong)
                    {
                        this.EmitEvent("goodlink");
                    }
                    // Waits a full interval after each round, so the gap between pings is the
                    // interval plus the time spent waiting for the pong.
                    Thread.Sleep(pingIntervalLong);
                }
            }
            _pingThread = null;
        }
        #endregion

        #region 发包
        /// <summary>
        /// An id of -1 asks for no acknowledgement; a positive id is the one the server's ACK must
        /// carry back.
        /// </summary>
        private void EmitMessage(int id, string raw)
        {
            EmitPacket(new Packet(EnginePacketType.MESSAGE, SocketPacketType.EVENT, -1, this._nsp, id, raw));
        }

        /// <summary>
        /// Sends the Socket.IO DISCONNECT for the namespace first, then the engine-level CLOSE.
        /// </summary>
        private void EmitClose()
        {
            EmitPacket(new Packet(EnginePacketType.MESSAGE, SocketPacketType.DISCONNECT, -1, this._nsp, -1, ""));
            EmitPacket(new Packet(EnginePacketType.CLOSE));
        }
        #endregion

        #region 回调函数
        /// <summary>
        /// Called by doQueue with _ackQueueLock held. The ack is removed before it is invoked, so
        /// its callback fires once. An id with no pending ack is ignored.
        /// </summary>
        private void InvokeAck(Packet packet)
        {
            for (int i = 0, imax = _ackList.Count; i < imax; i++)
            {
                if (_ackList[i].packetId != packet.id)
                {
                    continue;
                }

                Ack ack = _ackList[i];
                _ackList.RemoveAt(i);
                ack.Invoke(packet.data);
                return;
            }
        }
        #endregion

        #region 执行与关闭
        /// <summary>
        /// 使用 WebSocket 连接至 Server 端口
        /// </summary>
        /// <param name="url">u r l.</param>
        /// <returns>
        /// 是否能正常执行连接
        /// </returns>
        public bool Connect(string url)
        {
            // With no network the component destroys itself and returns false. It also returns
            // false when already connected. True only means the connect thread started, not that
            // the socket opened.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                RemoveSelf();
                return false;
            }
            if (!_connected)
            {
                this._url = url;
                // A socket kept from before a Close loses its handlers, so its late close can't
                // destroy this connection.
                if (_ws != null)
                {
                    DetachSocket();
                }
                _ws = new WebSocket(url);
                _ws.OnOpen += OnOpen;
                _ws.OnMessage += OnMessage;
                _ws.OnError += OnError;
                _ws.OnClose += OnClose;
                // Resets the flags so doQueue raises connect when the new socket opens, and no
                // earlier close is still pending.
                _wsConnected = false;
                _wellDestory = false;
                _connected = true;
                // 不要放在主程序线程连接 WebSocket
                _connectThread = new Thread(RunConnectThread);
                _connectThread.Start(_ws);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void DetachSocket()
        {
            _ws.OnOpen -= OnOpen;
            _ws.OnMessage -= OnMessage;
            _ws.OnError -= OnError;
            _ws.OnClose -= OnClose;
        }

        /// <summary>
        /// 重新连接
        /// </summary>
        public void ReConnect()
        {
            // Reuses the existing socket and connects on the calling thread, blocking it. It does
            // nothing before the first Connect.
            if (_ws != null)
            {
                _wsConnected = false;
                _connected = true;
                _ws.Connect();
            }
        }

        /// <summary>
        /// The table gets every event through BindMessage and gets OnDestroy when the component
        /// goes away.
        /// </summary>
        public void BindLua(LuaTable value)
        {
            _luaTable = value;
        }

        /// <summary>
        /// 使用 WebSocket 发送事件
        /// </summary>
        /// <param name="ev">Ev.</param>
        public void Emit(string ev)
        {
            // Emits are dropped while Update sees the device offline. The name is wrapped in a
            // JSON array, e.g. Emit("login") sends ["login"].
            if (!_net_offline)
            {
                EmitMessage(-1, string.Format("[\"{0}\"]", ev));
            }
        }

        /// <summary>
        /// 使用 WebSocket 发送事件，并绑定回调函数
        /// </summary>
        /// <param name="ev">Ev.</param>
        /// <param name="action">Action.</param>
        public void Emit(string ev, Action<string> action)
        {
            if (!_net_offline)
            {
                // Ids start at 1 and increase per call. The server's ACK carries the same id back
                // for matching in HandleMessage.
                // The ack is pending before the packet leaves, so a fast reply finds it.
                lock (_ackQueueLock)
                {
                    _ackList.Add(new Ack(++_packetId, action));
                }
                EmitMessage(_packetId, string.Format("[\"{0}\"]", ev));
            }
        }

        /// <summary>
        /// 使用 WebSocket 发送 JSON 数据
        /// </summary>
        /// <param name="ev">Ev.</param>
        /// <param name="data">Data.</param>
        public void Emit(string ev, string data)
        {
            if (!_net_offline)
            {
                // data must already be JSON text, since it is inserted unquoted. E.g. event move
                // with data {"x":1} sends ["move",{"x":1}].
                EmitMessage(-1, string.Format("[\"{0}\",{1}]", ev, data));
            }
        }

        /// <summary>
        /// 使用 WebSocket 发送 JSON 数据，并绑定回调函数
        /// </summary>
        /// <param name="ev">Ev.</param>
        /// <param name="data">Data.</param>
        /// <param name="action">Action.</param>
        public void Emit(string ev, string data, Action<string> action)
        {
            if (!_net_offline)
            {
                lock (_ackQueueLock)
                {
                    // Registered under the lock before sending, as in the callback overload
                    // without data.
                    _ackList.Add(new Ack(++_packetId, action));
                }
                EmitMessage(_packetId, string.Format("[\"{0}\",{1}]", ev, data));
            }
        }
        /// <summary>
        /// 关闭 WebSocket 连接
        /// </summary>
        public void Close()
        {
            // Sends the disconnect packets while the socket can still be used, then stops the
            // loops. The socket object stays until OnDestroy or the next Connect.
            EmitClose();
            _connected = false;
        }

        /// <summary>
        /// 获取 Client 与 Server 端口的延时 (latency = roundTrip / 2)
        /// </summary>
        /// <returns>返回单位毫秒</returns>
        public double GetLatency()
        {
            // While a ping is waiting or after the connection ends, the value is the full time
            // since the last ping, not half. This lets a stalled link show as a growing number,
            // capped at 3,000,000 ms.
            if (_thPinging || !_connected)
            {
                _latency = DateTime.Now.Subtract(_pingStart).TotalMilliseconds;
            }
            // 上限 50 分钟
            if (_latency > 50 * 60 * 1000)
            {
                _latency = 50 * 60 * 1000;
            }
            return _latency;
        }

        /// <summary>
        /// Static, so Lua event delivery is serialised across all instances and threads.
        /// </summary>
        private static object SOCKET_LOCK = new object();
        protected void OnApplicationQuit()
        {
            this.Close();
        }
        /// <summary>
        /// 游戏最小化时，socket暂停
        /// </summary>
        /// <param name="pause">是否暂停</param>
        protected void OnApplicationPause(bool pause)
        {
            // FixedUpdate skips doQueue while paused, so a background thread drains the queues
            // instead. On resume that thread is aborted, and the component is removed if a close
            // arrived during the pause.
            this._pause = pause;
            if (_pause) {
                this._queueThread = new Thread(RunQueueThread);
                this._queueThread.Start();
            } else {
                if (this._queueThread != null)
                {
                    this._queueThread.Abort();
                    this._queueThread = null;
                }
                if (this._wellDestory)
                {
                    this.RemoveSelf();
                }
            }
        }

        #endregion
        /// <summary>
        /// Calls doQueue in a tight loop, with no sleep, while paused and connected.
        /// </summary>
        private void RunQueueThread(object obj)
        {
            while (_pause && _connected)
            {
                this.doQueue();
            }
        }

        /// <summary>
        /// Each call drains every queued ACK, delivers at most one event, reports a change of
        /// socket state and expires at most one ack. An event burst therefore takes one call per
        /// event.
        /// </summary>
        private void doQueue() {
            //消息队列
            lock (_ackQueueLock)
            {
                while (_ackQueue.Count > 0)
                {
                    // 回呼 Ack Packet
                    InvokeAck(_ackQueue.Dequeue());
                }
            }
            lock (_eventQueueLock)
            {
                if (_eventQueue.Count > 0)
                {
                    // Taken inside the event lock, so lock order here is event queue, then
                    // SOCKET_LOCK.
                    lock (SocketIO.SOCKET_LOCK)
                    {
                        EmitEvent(_eventQueue.Dequeue());
                    }

                }
            }
            	
            //连接情况检查
            if (this._ws != null && this._wsConnected != this._ws.IsConnected)
            {
                // The first poll after the socket opens queues connect, and the first after it
                // drops queues disconnect. Both are delivered on later calls.
                this._wsConnected = this._ws.IsConnected;
                if (this._wsConnected)
                {
                    EmitEvent("connect");
                }
                else
                {
                    EmitEvent("disconnect");
                }
            }

            lock (_ackQueueLock)
            {
                if (_ackList.Count > 0)
                {
                    // Only the head, the oldest ack, is checked. With ackExpirationTime 1800, an
                    // ack older than 30 minutes is dropped without its callback running.
                    if (DateTime.Now.Subtract(_ackList [0].time).TotalSeconds >= ackExpirationTime)
                    {
                        _ackList.RemoveAt(0);
                    }
                }
            }

        }
        #region Public
        /// <summary>
        /// Runs on Unity's fixed timestep. It drives the queue while not paused and carries out the
        /// removal that OnClose flagged.
        /// </summary>
        public void FixedUpdate()
        {
            if (!this._pause) {
                this.doQueue();
            }
            if (_wellDestory && this.gameObject != null)
            {
                this.RemoveSelf();
            }
        }
        /// <summary>
        /// Returns false while Update considers the device offline.
        /// </summary>
        public bool LatencyStatus()
        {
            return !_net_offline;
        }

        #endregion
        protected void Update()
        {
            // Checks reachability about once a second. On the change to unreachable the component
            // removes itself once, and emits stay dropped until reachability returns.
            _netCheckStamp += Time.deltaTime;
            if (_netCheckStamp > 1)
            {
                var net_rea = Application.internetReachability;
                if (net_rea == NetworkReachability.NotReachable)
                {
                    if (!_net_offline)
                    {
                        _net_offline = true;
                        this.RemoveSelf();
                    }
                }
                else if (_net_offline)
                {
                    _net_offline = false;
                }
                _netCheckStamp = 0;
            }
        }
        /// <summary>
        /// Unity's Destroy takes effect after the current frame; the teardown itself happens in
        /// OnDestroy.
        /// </summary>
        public void RemoveSelf()
        {
            try
            {
                Destroy(this.gameObject);
            }
            catch (Exception ex)
            {
                ZLog.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Stops the loops and aborts worker threads, and sends disconnect packets if the socket
        /// was seen open. It then detaches handlers and closes asynchronously. Last, it calls the
        /// Lua OnDestroy when IsRealState is true.
        /// </summary>
        protected void OnDestroy()
        {
            _connected = false;
            // 停止线程
            if (_connectThread != null)
            {
                _connectThread.Abort();
                _connectThread = null;
            }
            if (_pingThread != null)
            {
                _pingThread.Abort();
                _pingThread = null;
            }
            if (_queueThread != null)
            {
                _queueThread.Abort();
                _queueThread = null;
            }

            if (_ws != null && _wsConnected)
            {
                Close();
                // WebSocket 协议停止 WebSocket 连接
                _wsConnected = false;

            }
            // The socket itself is closed in any state, and no longer reaches this object.
            if (_ws != null)
            {
                DetachSocket();
                _ws.CloseAsync();
            }
            if (_luaTable != null)
            {
                if (_luaTable.IsRealState)
                {
                    BindSocketDestory bindSocketDestory = _luaTable.Get<SocketIO.BindSocketDestory>("OnDestroy");
                    if (bindSocketDestory != null)
                    {
                        bindSocketDestory(_luaTable);
                        bindSocketDestory = null;
                    }
                }
                _luaTable = null;

            }
        }



        /// <summary>
        /// Signatures that xLua binds to Lua functions. Their int results are not used here.
        /// </summary>
        [CSharpCallLua]
        public delegate int BindMessageDelegate(LuaTable self, string data);

        [CSharpCallLua]
        public delegate int BindSocketDestory(LuaTable self);
    }


}
