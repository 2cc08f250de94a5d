/*
 * Extension helpers that either create a child GameObject carrying a new component, or add an
 * Image with a sprite, and return the new component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelreRex
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// 添加一个新物体，组件
        /// </summary>
        /// <param name="isWorldStays">世界坐标是否保持原位置</param>
        public static T AddChild<T>(this GameObject parent, bool isWorldStays = false) where T : Component
        {
            var child = new GameObject();
            // With isWorldStays false, the child's local transform values are kept relative to the
            // parent instead of its world pose.
            child.transform.SetParent(parent.transform, isWorldStays);
            return child.AddComponent<T>();
        }

        public static Image AddImage(this GameObject go, Sprite sprite)
        {
            var img = go.AddComponent<Image>();
            img.sprite = sprite;
            return img;
        }
    }
}
