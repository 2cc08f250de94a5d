/*
 * Wraps the Android Java side: Startup looks up the current Unity activity and a static helper
 * object on a bridge activity class, and the instance methods forward config, login, share, device
 * and install requests to them, returning a fixed fallback while the reference they need is null.
 * A started social login records its type in _action. Java reports back through JniBridgeCallback,
 * which clears the pending action and forwards the JSON to AppConfig. If the app resumes with an
 * action still pending, a timer sends a failure payload instead. Share is static and builds its
 * own Java objects.
 */
using UnityEngine;

namespace Calveno
{
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class JniBridge : MonoSingleton<JniBridge>
    {
        /// <summary>
        /// Java handles filled by Startup; until then they are null, and the methods below check
        /// them before calling.
        /// </summary>
        AndroidJavaClass _PlayerClass = null;
        AndroidJavaClass _BridgeClass = null;
        AndroidJavaObject _currentActivity = null;
        AndroidJavaObject _jniSystem = null;
        /// <summary>
        /// Social type of the login awaiting a callback; 0 means none is pending. A matching
        /// callback or the resume timeout clears it.
        /// </summary>
        int _action = 0;
        /// <summary>
        /// Id returned by Timer.SetTimeout for the pending-login timeout; 0 means no timer is
        /// armed.
        /// </summary>
        long _timer_guid = 0;

        protected override void Init() { }

        /// <summary>
        /// Must run before the other instance methods can reach Java; it resolves
        /// UnityPlayer.currentActivity and the bridge class's static jniSystemHelp field, then
        /// returns true.
        /// </summary>
        public override bool Startup(params object[] values)
        {
            _PlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            _currentActivity = _PlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            _BridgeClass = new AndroidJavaClass("com.supremeking.official.unitybridge.UnityBridgeActivity");
            _jniSystem = _BridgeClass.GetStatic<AndroidJavaObject>("jniSystemHelp");

            return true;
        }
        public bool InitConfig(string WXAppID)
        {
            if (_currentActivity != null)
            {
                _currentActivity.Call("InitConfig", WXAppID);
                return true;
            }

            return false;
        }
        public string GetSchemeQuery()
        {
            if (_currentActivity != null)
            {
                return _currentActivity.Call<string>("GetSchemeQuery");
            }
            return "";
        }

        /// <summary>
        /// Zeroing the id after clearing keeps a second call from clearing an old id again; with no
        /// timer armed it does nothing.
        /// </summary>
        void _resetTimer()
        {
            if (_timer_guid != 0)
            {
                Timer.ClearTimeout(_timer_guid);
                _timer_guid = 0;
            }
        }
        /// <summary>
        /// Any old timeout is cancelled first. Only a true reply from the activity records action
        /// as pending, so a failed start leaves _action with whatever it held before. Types other
        /// than WECHAT, FACEBOOK and ZALO return false without calling Java.
        /// </summary>
        public bool LoginByAction(int action)
        {
            _resetTimer();
            if (_currentActivity != null)
            {
                switch (action)
                {
                    case (int)AccountManager.SocialType.WECHAT:
                        if (_currentActivity != null)
                        {
                            if (_currentActivity.Call<bool>("LoginByWechat"))
                            {
                                _action = action;
                                return true;
                            }

                            return false;
                        }
                        return false;
                    case (int)AccountManager.SocialType.FACEBOOK:
                        if (_currentActivity != null)
                        {
                            if (_currentActivity.Call<bool>("LoginByFacebook"))
                            {
                                _action = action;
                                return true;
                            }
                        }

                        return false;
                    case (int)AccountManager.SocialType.ZALO:
                        if (_currentActivity != null)
                        {
                            if (_currentActivity.Call<bool>("LoginByZalo"))
                            {
                                _action = action;
                                return true;
                            }
                        }

                        return false;
                    default:
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Pausing cancels the timeout. Resuming with a login still pending arms it with the 6000
        /// delay passed to Timer.SetTimeout. If no callback has cleared _action when it fires, a
        /// payload with that action and code -1 goes to AppConfig, and _action drops to 0.
        /// </summary>
        protected virtual void OnApplicationPause(bool isPause)
        {
            if (isPause)
            {
                _resetTimer();
            }
            else if (_action != 0)
            {
                _timer_guid = Timer.SetTimeout(6000, () =>
                {
                    if (_action != 0)
                    {
                        AppConfig.Instance.JniCallback("{\"action\":" + _action + ", \"code\":-1, \"data\":\"\"}");
                        _action = 0;
                    }
                }, 1);
            }
        }
        protected virtual void OnApplicationFocus(bool hasFocus) { }

        /// <summary>
        /// Only WECHAT and ZALO are forwarded, with the JSON unchanged; FACEBOOK and any other type
        /// are ignored, and no result is returned.
        /// </summary>
        public void ShareByAction(int action, string jsonData)
        {
            if (_currentActivity != null)
            {
                switch (action)
                {
                    case (int)AccountManager.SocialType.WECHAT:
                        _currentActivity.Call("ShareByWechat", jsonData);
                        break;
                    case (int)AccountManager.SocialType.ZALO:
                        _currentActivity.Call("ShareByZalo", jsonData);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Uses neither Java handle; the result depends only on Crypto.MD5 applied to an empty
        /// input, so it is the same on every call.
        /// </summary>
        public string GetMacAddress()
        {
            return Crypto.MD5("");
        }
        public string GetDevice()
        {
            if (_jniSystem != null)
            {
                return _jniSystem.Call<string>("GetDeviceID");
            }
            return "";
        }
        /// <summary>
        /// Returns the helper's checkEmulator answer, or 65536 when Startup has not set the helper.
        /// </summary>
        public long CheckEmulator()
        {
            if (_jniSystem != null)
            {
                return _jniSystem.Call<long>("checkEmulator");
            }
            return 65536;
        }

        public string GetCountry()
        {
            if (_jniSystem != null)
            {
                return _jniSystem.Call<string>("GetCountry");
            }
            return "";
        }
        public bool InstallApk(string path)
        {
            return _currentActivity != null && _currentActivity.Call<bool>("InstallApk", path);
        }

        /// <summary>
        /// When the callback's action field equals the pending action, the pending state and timer
        /// are cleared, so the resume timeout cannot send a second result. The string is forwarded
        /// to AppConfig in every case, matching or not.
        /// </summary>
        public void JniBridgeCallback(string value)
        {
            JsonData jsonData = ZJson.Deserialize<JsonData>(value);
            if (jsonData != null && (int)jsonData["action"] == _action)
            {
                _action = 0;
                _resetTimer();
            }

            AppConfig.Instance.JniCallback(value);
        }

        /// <summary>
        /// Needs no Startup call: it looks up the activity itself and opens the system chooser,
        /// titled title, for an ACTION_SEND intent of type text/plain that carries content as
        /// EXTRA_TEXT.
        /// </summary>
        public static void Share(string content, string title)
        {
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment");

            AndroidJavaObject currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");         //获取当前 unityAcitivity
            AndroidJavaObject mimeType = new AndroidJavaObject("java.lang.String", "text/plain");       //设置内容格式
            AndroidJavaObject content1 = new AndroidJavaObject("java.lang.String", content);
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<AndroidJavaObject>("ACTION_SEND"));
            // setType and putExtra change the intent in place, so their return values can be
            // ignored and createChooser sees both settings.
            intent.Call<AndroidJavaObject>("setType", mimeType);  //设置分享类型
            intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_TEXT"), content1);
            currentActivity.Call("startActivity", intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, title));
        }
    }
}
