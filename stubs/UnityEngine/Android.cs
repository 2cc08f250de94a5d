// Stand-in for the Android side (AndroidJavaClass/AndroidJavaObject). Fields are real through
// Get/Set/GetStatic/SetStatic; a method answers from a handler the host registers for (class,
// method) with AndroidJavaObject.Register; an unregistered method returns the type's default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> s_Handlers = new Dictionary<string, Func<AndroidJavaObject, object[], object>>();
        static readonly Dictionary<string, Dictionary<string, object>> s_Statics = new Dictionary<string, Dictionary<string, object>>();
        readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            constructorArgs = args;
        }

        public string className { get; }
        /// <summary>The arguments it was made with.</summary>
        public object[] constructorArgs { get; }

        /// <summary>Host: answers calls of the method on objects and classes of that Java class.</summary>
        public static void Register(string className, string methodName, Func<AndroidJavaObject, object[], object> handler) => s_Handlers[className + "." + methodName] = handler;

        /// <summary>Host: forgets every handler and static field.</summary>
        public static void ResetAll()
        {
            s_Handlers.Clear();
            s_Statics.Clear();
        }

        object Invoke(string methodName, object[] args)
        {
            return s_Handlers.TryGetValue(className + "." + methodName, out var handler) ? handler(this, args) : null;
        }

        static T Convert<T>(object value) => value == null ? default(T) : (T)value;

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args));

        public T Get<T>(string fieldName) => m_Fields.TryGetValue(fieldName, out var v) ? Convert<T>(v) : default(T);
        public void Set<T>(string fieldName, T value) => m_Fields[fieldName] = value;

        public T GetStatic<T>(string fieldName)
        {
            return s_Statics.TryGetValue(className, out var fields) && fields.TryGetValue(fieldName, out var v) ? Convert<T>(v) : default(T);
        }

        public void SetStatic<T>(string fieldName, T value)
        {
            if (!s_Statics.TryGetValue(className, out var fields))
            {
                s_Statics[className] = fields = new Dictionary<string, object>();
            }
            fields[fieldName] = value;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
