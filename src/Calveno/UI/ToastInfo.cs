#if UNITY || HAS_UNITY
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using XLua;
using Calveno.Common;

namespace Calveno.UI {
    [LuaCallCSharp(GenFlag.No)]
    class ToastInfo
    {
        public string msg;
        public ToastStatus status;
        public float duration;
        public string[] formatText;

        public ToastInfo(string msg, ToastStatus status, float duration, string[] formatText)
        {
            this.msg = msg;
            this.status = status;
            this.duration = duration;
            this.formatText = formatText;
        }
    }
}
#endif
