#if UNITY || HAS_UNITY
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Calveno.Common;

namespace Calveno.UI {
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    public class UILoading : MonoBehaviour {
        public GameObject icon = null;
        private int _showtype = 0;
        private bool _isShow = false;
        private float time = 0;
        private bool loadicon = false;

        public int showtype {
            set {
                _showtype = value;
            }
        }

        public bool isShow {
            set {
                _isShow = value;
            }
        }
        public void Show(int type)
        {
            _showtype = type;
            time = 0;
            loadicon = false;
            icon.SetActive(false);
        }

        public void Dismiss()
        {
            icon.SetActive(false);
        } 

        // Update is called once per frame
        void Update()
        {
            if(_isShow) {
                if(_showtype == 0 && !loadicon) {
                    time+=Time.deltaTime;
                    if(time>=1.0f) {
                        loadicon = true;
                        icon.SetActive(true);
                    }

                }
            }
        }

    }
}         
#endif
