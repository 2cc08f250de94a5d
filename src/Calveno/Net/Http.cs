/*
 * Runs HTTP requests through UnityWebRequest from one MonoSingleton component, one request at a
 * time per group. The static Post, Get and Request helpers hand out pooled HttpRequest objects,
 * and DoRequest queues one under its group. When that group is idle, CheckQueue starts DoPost or
 * DoGet as a coroutine; the coroutine passes the finished UnityWebRequest to endRequest, then
 * frees the group and starts its next entry. Values from AddHttpParams join every GET query and
 * POST body. Update checks reachability once more than a second has built up, failing running
 * requests on going offline and restarting the group queues on return.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Calveno.Net { 
    public class Http: MonoSingleton<Http>{
        /// <summary>
        /// Pending requests keyed by group name; each RequstCache holds a FIFO queue and a status,
        /// 0 when idle and 1 while one of its requests runs.
        /// </summary>
        private Dictionary<string, RequstCache> _reqQueue;
        /// <summary>
        /// Pool of reset HttpRequest objects; getHttpRequest takes from the front and
        /// AddHttpRequestPool appends.
        /// </summary>
        private List<HttpRequest> _reqCache;
        /// <summary>
        /// Requests whose coroutine is running; Update walks this list to fail them all when the
        /// network drops.
        /// </summary>
        private List<HttpRequest> _requesting;
        /// <summary>
        /// Shared parameters from addHttpParams, created on the first add and null until then.
        /// </summary>
        private Dictionary<string, object> _params;
        
        object getPatams(string key){
            if(_params != null && _params.ContainsKey(key)){
                return _params[key];
            }
            return null;
        }

        protected override void Init() {
            _reqQueue = new Dictionary<string, RequstCache>();
            _reqCache = new List<HttpRequest>();
            _requesting = new List<HttpRequest>();
        }

        /// <summary>
        /// Turns a finished UnityWebRequest into one Complete or Error call on the request. Network
        /// errors, HTTP errors and codes outside 200–299 all give the error text plus ",code = N",
        /// with status -1. A null webRequest, as the offline paths pass, gives a fixed "Cannot
        /// connect" error.
        /// </summary>
        void endRequest(HttpRequest request, UnityWebRequest webRequest) {
            //清理里面 协程
            if(request.coroutine != null){
                StopCoroutine(request.coroutine);
                request.coroutine = null;
            }
            if (webRequest != null) {
                if (webRequest.isNetworkError) {
                    request.Error(string.Format("{0},code = {1}", webRequest.error, webRequest.responseCode), -1);
                } else {
                    if (webRequest.isHttpError) {
                        request.Error(string.Format("{0},code = {1}", webRequest.error, webRequest.responseCode), -1);
                    } else {
                        // Only codes 200 through 299 count as success; for example, a 304 is not
                        // flagged as an HTTP error but still goes to Error below.
                        if (webRequest.responseCode >= 200 && webRequest.responseCode < 300) {
                            if (HttpDataType.TEXTURE.CompareTo(request.dataType) == 0) {
                                // Wraps the downloaded texture in a Sprite that covers the whole
                                // image, with its pivot at the centre.
                                Texture2D tex = DownloadHandlerTexture.GetContent(webRequest);
                                Sprite texture = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                                request.Complete(texture);
                            } else if(HttpDataType.DOWNLOAD_FILE.CompareTo(request.dataType) == 0 ){
                                // DownloadHandlerFile has already written the file to disk, so the
                                // callback gets the saved path as text and no bytes.
                                var path = (string)request.GetBody("path");
                                request.Complete(path, null);
                            } else {
                                request.Complete(webRequest.downloadHandler.text, webRequest.downloadHandler.data);
                            }
                        } else {
                            request.Error(string.Format("{0},code = {1}", webRequest.error, webRequest.responseCode), -1);
                        }
                    }
                }
            } else {
                request.Error("Cannot connect to destination host", -1);
            }
        }

        /// <summary>
        /// Coroutine for every method other than POST: a texture download, a download to a file, or
        /// a plain GET with the shared parameters, the serialized query and the headers applied.
        /// </summary>
        IEnumerator DoGet(HttpRequest request) {
            string group = null;
            if(request != null){
                group = request.group;
                // Progress flag, read only in the file-download branch from the "progress" body
                // key, so other requests never report progress.
                bool p = false;
                UnityWebRequest webRequest;
                if(request.dataType == HttpDataType.TEXTURE){
                    webRequest = UnityWebRequestTexture.GetTexture(request.Url);
                    webRequest.timeout = 30;
                }else if(request.dataType == HttpDataType.DOWNLOAD_FILE){
                    string path = null;
                    if(request.ContainsBodyKey("path")){
                        path = (string)request.GetBody("path");
                    }
                    // Without a "path" body entry, the file goes to persistentDataPath under the
                    // URL's file name; for example, a URL ending in "/res/pack.zip" saves to
                    // persistentDataPath/pack.zip.
                    if(path == null){
                        string name = Path.GetFileName(request.Url);
                        path = Path.Combine(Application.persistentDataPath, name);
                    }
                    if(request.ContainsBodyKey("progress")){
                        p = (bool)request.GetBody("progress");
                    }
                    // Writes the resolved path back into the body so endRequest can report it on
                    // completion.
                    request.AddBody("path", path);

                    // Size stays 0, and no "size" entry is added, when the HEAD request fails; a
                    // missing Content-Length header also converts to 0.
                    ulong size = 0;
                    using (UnityWebRequest webHeadRequest = UnityWebRequest.Head(request.Url))
                    {
                        yield return webHeadRequest.SendWebRequest();
                        if(webHeadRequest.isDone && !webHeadRequest.isNetworkError && !webHeadRequest.isHttpError)
                        {
                            size = Convert.ToUInt64(webHeadRequest.GetResponseHeader("Content-Length")); //获取超链接中本文件的大小
                            request.AddBody("size", size);
                        }
                    }

                    if (FileHelper.CheckFileExist(path))
                    {
                        FileHelper.SafeDeleteFile(path);
                    }
                    // Made after the HEAD request, so a stop while it waits leaves no request behind.
                    webRequest = UnityWebRequest.Get(request.Url);
                    webRequest.downloadHandler = new DownloadHandlerFile(path);
                    path = null;
                }else {
                    addParams(request, false);
                    request.SerializeQuery();
                    webRequest = UnityWebRequest.Get(request.Url);
                    webRequest.timeout = 30;
                    request.SetWebRequestHeader(webRequest);
                }
                using (webRequest) {
                    // With progress on, the request is started without waiting and polled once per
                    // frame. A missing "size" entry converts to 0, so totalBytes may be 0.
                    if(p){
                        webRequest.SendWebRequest();
                        var totalBytes = Convert.ToUInt64(request.GetBody("size"));
                        while(!webRequest.isDone){
                            request.Progress(webRequest.downloadProgress, webRequest.downloadedBytes, totalBytes);
                            yield return null;
                        }
                        // A last report at full progress, sent even if the loop never ran.
                        request.Progress(1, totalBytes, totalBytes);
                    }else {
                        yield return webRequest.SendWebRequest();
                    }
                    
                    // Cleared first so endRequest skips StopCoroutine on this finishing coroutine,
                    // and dropped from the running list so Update's offline pass no longer fails
                    // it.
                    request.coroutine = null;
                    _requesting.Remove(request);
                    // Runs inside the using block so the response is read before the
                    // UnityWebRequest is disposed.
                    endRequest(request, webRequest);
                }
            }
            RequstCache cache = GetCache(group);
            if (cache != null) {
                cache.status = 0;
                CheckQueue(cache);
            }
        }

        /// <summary>
        /// Coroutine for POST: shared parameters go into the body, query values are appended to the
        /// URL, the body becomes a WWWForm, and the group is then released as in DoGet.
        /// </summary>
        IEnumerator DoPost(HttpRequest request) {
            string group = null;
            if(request != null){
                group = request.group;
                addParams(request, true);
                request.SerializeQuery();
                WWWForm body;
                request.SerializeBody(out body);
                using (UnityWebRequest webRequest = UnityWebRequest.Post(request.Url, body)) {
                    webRequest.timeout = 30;
                    request.SetWebRequestHeader(webRequest);
                    yield return webRequest.SendWebRequest();
                    request.coroutine = null;
                    _requesting.Remove(request);
                    endRequest(request, webRequest);
                }
            }
            RequstCache cache = GetCache(group);
            if (cache != null) {
                cache.status = 0;
                CheckQueue(cache);
            }
        }
        /// <summary>
        /// Queues the request under its group and tries to start it at once; while offline it skips
        /// the queue and fails the request. A null request does nothing.
        /// </summary>
        void nextRequest(HttpRequest request = null) {
            if (request != null) {
                if(!_net_offline){
                    string group = request.group;
                    RequstCache cache = GetCache(group);
                    if (cache == null) {
                        cache = new RequstCache();
                        _reqQueue.Add(group, cache);
                    }
                    cache.queue.Add(request);
                    CheckQueue(cache);
                }else {
                    endRequest(request, null);
                }
            }
        }
        /// <summary>
        /// Starts the oldest queued request of an idle group, so each group runs its requests one
        /// at a time in arrival order. For example, with three GETs in "def", the first starts and
        /// status becomes 1; the other two wait until the finishing coroutine sets status back to 0
        /// and calls here again.
        /// </summary>
        void CheckQueue(RequstCache cache) {
            if (cache != null && cache.status == 0 && cache.queue.Count > 0) {
                cache.status = 1;
                HttpRequest request = cache.queue[0];
                cache.queue.RemoveAt(0);
                Coroutine cor = null;
                // Only the exact string "POST" uses DoPost; every other method, including "PUT" or
                // a lowercase "post", runs through DoGet.
                if(request.method == "POST"){
                    cor = StartCoroutine(DoPost(request));
                } else {
                    cor = StartCoroutine(DoGet(request));
                }
                request.coroutine = cor;
                _requesting.Add(request);
            }
        }
        /// <summary>
        /// Returns null for a group that has no queue yet; a null group maps to "def".
        /// </summary>
        RequstCache GetCache(string group = null) {
            if(group == null) group = "def";
            RequstCache cache;
            _reqQueue.TryGetValue(group, out cache);
            return cache;
        }
        HttpRequest getHttpRequest(){
            HttpRequest request;
            if(_reqCache != null && _reqCache.Count > 0){
                request = _reqCache[0];
                _reqCache.RemoveAt(0);
            }else  {
                request = new HttpRequest();
            }
            return request;
        }
        public void AddHttpRequestPool(HttpRequest request){
            request.Reset();
            _reqCache.Add(request);
        }

        /// <summary>
        /// The values of addHttpParams go with every request, as query for GET and body for POST,
        /// unless the request set that key itself.
        /// </summary>
        void addParams(HttpRequest request, bool body){
            if(_params == null) return;
            foreach(var key in _params.Keys){
                if(body && !request.ContainsBodyKey(key)){
                    request.AddBody(key, getPatams(key));
                } else if(!body && !request.ContainsQueryKey(key)){
                    request.AddQuery(key, getPatams(key));
                }
            }
        }

        /// <summary>
        /// Adding a key that is already present throws ArgumentException from Dictionary.Add.
        /// </summary>
        public void addHttpParams(string key, object value){
            if(_params == null){
                _params = new Dictionary<string, object>();
            }
            _params.Add(key, value);
        }
        
        float _netCheckStamp;
        /// <summary>
        /// Set after a check sees NotReachable; nextRequest fails new requests while it is true.
        /// </summary>
        bool _net_offline;
        protected void Update(){
            _netCheckStamp += Time.deltaTime;
            if(_netCheckStamp > 1){
                var status = Application.internetReachability;
                if(status == NetworkReachability.NotReachable){
                    if(!_net_offline){
                        _net_offline = true;
                        if(_requesting != null && _requesting.Count > 0){
                            // Walks backwards so that RemoveAt does not shift the entries still to
                            // visit.
                            for(var i = _requesting.Count - 1; i >= 0; i-- ){
                                var request = _requesting[i];
                                if(request.coroutine != null){
                                    StopCoroutine(request.coroutine);
                                    request.coroutine = null;
                                }
                                _requesting.RemoveAt(i);
                                endRequest(request, null);
                                // Clears the group status as DoGet and DoPost do, so the group
                                // runs again once back online.
                                RequstCache cache = GetCache(request.group);
                                if (cache != null) {
                                    cache.status = 0;
                                }
                            }
                        }
                        // Also ends the file-download HEAD coroutines, which are not in the
                        // running list.
                        StopAllCoroutines();
                    } 
                }else {
                    if(_net_offline){
                        _net_offline = false;
                        // Each group with requests waiting starts its next one.
                        foreach (var cache in _reqQueue.Values) {
                            CheckQueue(cache);
                        }
                    }
                }
                _netCheckStamp = 0;
            }
        }

        /// <summary>
        /// Current reachability as the int value of NetworkReachability: 0 not reachable, 1 carrier
        /// data network, 2 local area network.
        /// </summary>
        public static int NetworkStatus{
            get {
                return (int)Application.internetReachability;
            }
        }

        /// <summary>
        /// Only prepares a pooled request with its method and URL; nothing is sent until its Post,
        /// Get or Start is called.
        /// </summary>
        public static HttpRequest Post(string url) {
            HttpRequest request = Instance.getHttpRequest();
            request.method = "POST";
            request.Url = url;
            return request;
        }

        public static HttpRequest Get(string url) {
            HttpRequest request = Instance.getHttpRequest();
            request.method = "GET";
            request.Url = url;
            return request;
        }
        public static HttpRequest Request(string method, string url) {
            HttpRequest request = Instance.getHttpRequest();
            request.method = method;
            request.Url = url;
            return request;
        }
        public static void DoRequest(HttpRequest request) {
            Instance.nextRequest(request);
        }
        public static void AddHttpParams(string key, object value){
            Instance.addHttpParams(key, value);
        }
    }
}
