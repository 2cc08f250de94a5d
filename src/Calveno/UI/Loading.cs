#if UNITY || HAS_UNITY
using DG.Tweening;
using System;
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

namespace Calveno.UI {


    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    public class Loading : Singleton<Loading> {
        private int _showtype = 0;
        private int _state = 0;
        private bool _isShow = false;
        private UILoading _current;

        static public void Show(int type) {
            Instance._show(type);
        }

        static public void Dismiss() {
            Instance._dismiss();
        }

        protected async void _show(int type) {
            _showtype = type;
            if (!_isShow) {
                _isShow = true;
                if (_state == 0 && _current == null) {
                    _state = 1;
                    LuaLayer layer = GetPopLayer();
                    // With no scene to hold the pop layer nothing is shown, and a later Show tries
                    // again.
                    if (layer == null) {
                        _state = 0;
                        _dismiss();
                        return;
                    }
                    string path = "common/prefab/Loader";
                    if(type==1) {
                        path = "common/prefab/Socket_Loading";
                    }
                    var handle = Addressables.InstantiateAsync(path, layer.transform, false, true);
                    if(!handle.IsDone) {
                        await handle.Task;
                    }
                    var go = handle.Result;
                    // A failed load leaves no loader, and the dismiss below lets a later Show try
                    // again.
                    _current = go != null ? go.GetComponent<UILoading>() : null;
                    _state = 0;
                    if (_current != null) {
                        _current.showtype = type;
                        _current.isShow = true;
                    }
                }
                // While the prefab is still loading, the load's own end shows or dismisses it.
                if (_current != null && _isShow) {
                    _current.Show(type);
                } else if (_state == 0) {
                    _dismiss( );
                }
            }
        }

        protected void _dismiss() {
            _isShow = false;
            if (_current != null) {
                _current.isShow = false;
                _current.Dismiss();
                Addressables.ReleaseInstance(_current.gameObject);
                _current = null;
            }
        }

        LuaLayer GetPopLayer() {
            LuaSceneBehaviour mainBehaviour = LuaSceneBehaviour.current;
            if (mainBehaviour != null) {
                return mainBehaviour.AddLayer("PopLayer",  29000);
            }
            return null;
        }
        public override void Dispose() {
            _dismiss();
        }
    }
}

#endif
