using System;
using System.IO;
using Calveno;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calveno.Tests
{
    /// <summary>Each test starts on a fresh engine with the project's global state disposed, and can read what was logged.</summary>
    public abstract class EngineTest : IDisposable
    {
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _stdout = Console.Out;

        protected EngineTest()
        {
            Singleton<CalveNo>.Instance.Dispose();
            Engine.Reset();
            UnityEngine.AddressableAssets.Addressables.Clear();
            AndroidJavaObject.ResetAll();
            Console.SetOut(_log);
        }

        protected string Log => _log.ToString();

        /// <summary>Fills a private [SerializeField] field, as Unity's serializer does.</summary>
        protected static void Serialize(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        public virtual void Dispose()
        {
            Console.SetOut(_stdout);
        }
    }
}
