using System;
using UnityEngine;

namespace Calveno
{
    /// <summary>Settings the app sets at start, and the one listener for the native side's callbacks.</summary>
    public class AppConfig : Singleton<AppConfig>
    {
        public FontConfig Font;
        public bool isNotchScreen;
        public Action<string> jniListener;

        public void JniCallback(string json)
        {
            jniListener?.Invoke(json);
        }

        public override void Dispose()
        {
        }
    }

    public class FontConfig : ScriptableObject
    {
        public Font common;
    }
}
