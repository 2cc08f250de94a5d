/*
 * Wraps a log message in a Unity rich-text color tag chosen by level and writes it through
 * UnityEngine.Debug.Log. The static Debug, Info, Warn, Error and Fatal methods all route through
 * the singleton's Log.
 */
using System.Diagnostics;
using UnityEngine;

namespace Calveno
{
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class ZLog:Singleton<ZLog>
    {
        /// <summary>
        /// An explicit color overrides the level default. An empty string leaves the message
        /// untagged, and so does a level not listed below, since its color stays null.
        /// </summary>
        void Log(LogLevel level, object message, string color = null)
        {
            if (color == null)
            {
                switch (level)
                {
                    case LogLevel.Debug:
                        color = "#7E7EFF";
                        break;
                    case LogLevel.Info:
                        color = "#22FF22";
                        break;
                    case LogLevel.Warn:
                        color = "#FFFF22";
                        break;
                    case LogLevel.Error:
                        color = "#EE2222";
                        break;
                    case LogLevel.Fatal:
                        color = "#FF0000";
                        break;
                    default:
                        break;
                }
            }
            if (color != null && color.Length > 0)
            {
                message = "<color=" + color + ">" + message + "</color>";
            }

            // The name is fully qualified because this class's own static Debug method would hide
            // UnityEngine.Debug. Every level, Error and Fatal included, is logged as a plain
            // Debug.Log entry, so only the color marks severity.
            UnityEngine.Debug.Log(message);
        }

        public override void Dispose() { }

        public static void Debug(object message, string color = null)
        {
            Instance.Log(LogLevel.Debug, message, color);
        }
        public static void Info(object message, string color = null)
        {
            Instance.Log(LogLevel.Info, message, color);
        }

        public static void Warn(object message, string color = null)
        {
            Instance.Log(LogLevel.Warn, message, color);
        }
        public static void Error(object message, string color = null)
        {
            Instance.Log(LogLevel.Error, message, color);
        }
        public static void Fatal(object message, string color = null)
        {
            Instance.Log(LogLevel.Fatal, message, color);
        }
    }
}
