 /*
  * Creates a GameObject carrying a sliced LuaImage, parents it when a parent is given, and then
  * applies a middle-center anchor preset in either case.
  */
 using System;
 using UnityEngine;
 using UnityEngine.Events;
 using UnityEngine.UI;
 
 namespace Calveno.UI
 {
     public class LuaImage : Image
     {
        public static GameObject CreateGameObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(LuaImage));
            go.GetComponent<LuaImage>().type = Type.Sliced;
            if (parent != null)
            {
                UIUtils.SetParent(go.transform, parent);
            }
            UIUtils.SetAnchor(go, AnchorPresets.MiddleCenter, true);
            return go;
        }
     }
 }
