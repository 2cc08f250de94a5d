/*
 * Describes one HTTP call and carries its result back to the caller. Callers fill in the URL,
 * query, body, headers, group and dataType, then Post, Get or Start hands the object to Http's
 * queue. Http later calls SerializeQuery, SerializeBody and SetWebRequestHeader to build the
 * UnityWebRequest, and Progress, Complete or Error to report back. Every report shares one
 * HttpResponse object. After a Complete callback the request is reset into Http's pool, so its
 * fields are cleared once that callback returns.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using XLua;

namespace Calveno.Net {
    [LuaCallCSharp(GenFlag.No)]
	public class HttpRequest : IDisposable {
        private string _url;
        private string _method;
        private string _dataType;
        private Dictionary<string, object> _querys;
        private Dictionary<string, object> _bodys;
        private Dictionary<string, string> _heads;
        private Action<HttpResponse> _callback;
        private HttpResponse _response;
        /// <summary>
        /// Handle to the running DoGet or DoPost coroutine, set by Http so it can be stopped; null
        /// while the request is queued and after it finishes.
        /// </summary>
        internal Coroutine coroutine;

        public string Url {
            get{ return _url; }
            set{ _url = value; }
        }

        public string method {
            get{ return _method; }
            set {_method= value; }
        }

        /// <summary>
        /// Defaults to "def", the same name Http uses for a null group; requests that share a group
        /// run one after another.
        /// </summary>
        private string _group = "def";
        public string group {
            get { return _group; } 
            set { _group = value; }
        }

        public string dataType {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// Set only by Post, Get or Start, and cleared by Reset.
        /// </summary>
        public Action<HttpResponse> Callback{ 
            get{ return _callback; } 
        }


        private bool _overlay = true;
        public bool Overlay {
            get{ return _overlay; } 
            set { _overlay = value;}
        }

        /// <summary>
        /// Sends the request as POST.
        /// </summary>
        /// <param name="response">Response.</param>
        public HttpRequest Post(Action<HttpResponse> response) {
           _callback = response;
           _method = "POST";
           // Queues at once; the request may start within this call if its group is idle.
           Http.DoRequest(this);
           return this;
        }
        public HttpRequest Get(Action<HttpResponse> response){
           _callback = response;
           _method = "GET";
           Http.DoRequest(this);
           return this;
        }
        /// <summary>
        /// Keeps the method already set, as for requests made through Http.Request.
        /// </summary>
        public HttpRequest Start(Action<HttpResponse> response){
           _callback = response;
           Http.DoRequest(this);
           return this;
        }

        /// <summary>
        /// Status 1 marks an in-progress report; the same response object is updated and sent on
        /// every polled frame of the download.
        /// </summary>
        public void Progress(float progress, ulong down, ulong total){
            if(_response == null){
                _response = new HttpResponse();
            }
            _response.status = 1;
            _response.progress = progress;
            _response.downloadSize = down;
            _response.totalSize = total;
            toLuaCallback(_response);
        }
        /// <summary>
        /// 完成回应.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="data">Data.</param>
        public void Complete(string text, byte[] data) {
            if (_response == null) {
                _response = new HttpResponse();
            }
            _response.success = true;
            _response.text = text;
            _response.data = data;
            _response.status = 0;
            _response.progress = 1;
            // Passing true returns this request to the pool after the callback runs.
            toLuaCallback(_response, true);
        }

        /// <summary>
        /// Used for TEXTURE requests; the sprite goes into data and text is left as it was.
        /// </summary>
        public void Complete(Sprite sprite) {
            if (_response == null) {
                _response = new HttpResponse();
            }
            _response.success = true;
            _response.data = sprite;
            _response.status = 0;
            _response.progress = 1;
            toLuaCallback(_response, true);
        }

        /// <summary>
        /// Hands a closure to Loom.QueueOnMainThread that calls the callback with the shared
        /// _response field. For completions it then resets this request into Http's pool, so the
        /// callback sees the data before Reset disposes the response.
        /// </summary>
        void toLuaCallback(HttpResponse response, bool complete = false){
            Loom.QueueOnMainThread((val)=>{
                if (_callback != null) {
                    _callback(_response);
                }
                if(complete){
                    Http.Instance.AddHttpRequestPool(this);
                }
            }, null);
        }

        /// <summary>
        /// 错误回应.
        /// </summary>
        /// <param name="message">Message.</param>
        public void Error(string message, long status = 0) {
            if (_response == null) {
                _response = new HttpResponse();
            }
            // Status is set after HttpResponse.Error, which resets it to 0; endRequest passes -1.
            // Unlike Complete, this does not put the request back into the pool.
            _response.Error(message);
            _response.status = status;
            _response.progress = 0;
            toLuaCallback(_response);
        }
        /// <summary>
		/// Adds the query.
		/// </summary>
		/// <returns>The query.</returns>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public HttpRequest AddQuery(string key, object value) {
			if(_querys == null) { 
				_querys = new Dictionary<string, object>();
			}
			// A repeated key replaces the earlier value, here and in AddBody.
			if(_querys.ContainsKey(key)) {
				_querys.Remove(key);
			}
			_querys.Add(key, value);
			return this;
		}

		/// <summary>
		/// Serializes the query.
		/// </summary>
		/// <returns>The query.</returns>
		internal HttpRequest SerializeQuery() {
			// Appends to the URL itself, so calling this twice adds the query twice; keys and
			// values are URL-encoded.
			if(_querys != null && _querys.Count > 0) {
				// For example, Url "/api/list" with the queries page=2 and q="a b" becomes
				// "/api/list?page=2&q=a%20b".
				int index = 0;
                var sb = new StringBuilder();
                // Uses "?" only when the URL has none yet; an existing query is joined with "&".
                if(!Url.Contains("?")){
					sb.Append("?");
				} else {
					sb.Append("&");
				}
				string content = "";
				foreach(var key in _querys.Keys) {
					if(index > 0) {
						content = string.Format("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(Convert.ToString(_querys[key])));
					} else {
						content = string.Format("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(Convert.ToString(_querys[key])));
					}
					sb.Append(content);
					index++;
				}
				if(index > 0) {
					_url += sb.ToString();
				}
			}
			return this;
		}

		/// <summary>
		/// Adds the body.
		/// </summary>
		/// <returns>The body.</returns>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public HttpRequest AddBody(string key, object value) {
			if(_bodys == null) { 
				_bodys = new Dictionary<string, object>();
			}
			if(_bodys.ContainsKey(key)) {
				_bodys.Remove(key);
			}
			_bodys.Add(key, value);
			return this;
		}

        internal bool ContainsQueryKey(string key){
            return _querys != null && _querys.ContainsKey(key);
        }

        public bool ContainsBodyKey(string key){
            if(_bodys != null && _bodys.ContainsKey(key)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a missing key; DoGet casts the "path" and "progress" entries directly,
        /// so they must hold a string and a bool.
        /// </summary>
        public object GetBody(string key){
            if(_bodys != null && _bodys.ContainsKey(key)){
                _bodys.TryGetValue(key, out var value);
                return value;
            }
            return null;
        }

		public HttpRequest SetHeader(string key, string value){
			if(_heads == null){
                _heads = new Dictionary<string, string>();
            }
            if(_heads.ContainsKey(key)){
                _heads.Remove(key);
            }
            _heads.Add(key, value);
            return this;
		}
		/// <summary>
        /// Serializes the body.
        /// </summary>
        /// <returns>The body.</returns>
        internal HttpRequest SerializeBody(out WWWForm data) {
            // Always returns a form, empty when there is no body; null values are left out rather
            // than sent.
            data = new WWWForm();
            if(_bodys != null && _bodys.Count > 0) {
                foreach(var key in _bodys.Keys) {
                    var val = _bodys[key];
                    if(val != null) {
                        // Strings go in as fields and byte[] is sent as a file part; any other
                        // value, numbers included, goes in as its invariant text, so decimals always
                        // use a dot.
                        if(val.GetType() == typeof(string)) {
                            data.AddField(key, (string)val);
                        }else if(val is byte[]) {
                            data.AddBinaryData(key, (byte[])val);
                        } else {
                            data.AddField(key, Convert.ToString(val, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            return this;
        }

        internal void SetWebRequestHeader(UnityWebRequest request) {
			if(_heads != null && _heads.Count > 0){
				foreach(var key in _heads.Keys){
					// Headers with a null value are not sent.
					if(_heads[key] != null) {
                        request.SetRequestHeader(key, _heads[key]);
                    }
				}
			}
		}

        /// <summary>
        /// Clears per-request state for reuse; method is kept and carried into the next use of this
        /// object, and group goes back to "def".
        /// </summary>
        public void Reset(){
            // The query, body and header dictionaries stay allocated but empty, so they are reused
            // when the object is used again.
            _url = null;
            _group = "def";
            _dataType = null;
            _callback = null;
            if(_querys != null) _querys.Clear();
            if(_bodys !=  null) _bodys.Clear();
            if(_heads != null ) _heads.Clear();
            // Only drops the handle; it does not stop the coroutine.
            if(coroutine != null){
                coroutine = null;
            }
            if(_response != null) {
                _response.Dispose();
                _response = null;
            }
        }
        /// <summary>
        /// Same as Reset; the object stays usable afterwards.
        /// </summary>
        public void Dispose() {
            Reset();
        }
    }
}
