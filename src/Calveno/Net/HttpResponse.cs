/*
 * Result passed to HttpRequest callbacks: status is 1 during progress reports, 0 on success, and
 * the code given to HttpRequest.Error on failure. data holds bytes, a Sprite, or null.
 */
using System;
using UnityEngine;
using XLua;

namespace Calveno.Net {
    [LuaCallCSharp(GenFlag.No)]
	public class HttpResponse : IDisposable {

        public long status { get; set; }
        public ulong downloadSize {get; set;}
        public ulong totalSize {get; set;}
        public float progress { get; set; }
        public string text { get; set; }
        public object data { get; set; }
        public bool success { get; set; }
        public string message { get; set; }


        /// <summary>
		/// Error the specified msg.
		/// </summary>
		/// <returns>The error.</returns>
		/// <param name="msg">Message.</param>
		public void Error(string msg){
			// Clears success; the caller sets status afterwards.
			success = false;
			message = msg;
            status = 0;
		}

        // Dispose the HttpResponse.
		public void Dispose() {
		}
    }
}
