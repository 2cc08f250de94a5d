/*
 * Declares two serializable data holders. EventComponent ties an event type and a tag to a
 * component. Injection describes a named binding to one GameObject, a list of them, or object and
 * string values.
 */
using XLua;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    [Serializable]
    internal class EventComponent
    {
        public EventType type;
        public string tag;
        public Component component;
    }

    [Serializable]
    class Injection
    {
        /// <summary>
        /// This field is internal without SerializeField, so unlike the public fields Unity does
        /// not serialize it.
        /// </summary>
        internal bool isEditor;
        public bool isList;
        public string name;
        public BindType type;
        public GameObject go;
        public List<GameObject> list;
        public List<UnityEngine.Object> vals;

        public object val;
        public string szVal;
    }
}
