using System;
using System.Collections.Generic;

namespace Calveno
{
    /// <summary>
    /// Owner of the global state: Dispose disposes every Singleton made so far and destroys every
    /// MonoSingleton, so the next Instance of each is a fresh one.
    /// </summary>
    public class CalveNo : Singleton<CalveNo>
    {
        private static readonly List<KeyValuePair<Action, Action>> _made = new List<KeyValuePair<Action, Action>>();

        internal static void Track(Action dispose, Action forget)
        {
            lock (_made)
            {
                _made.Add(new KeyValuePair<Action, Action>(dispose, forget));
            }
        }

        public override void Dispose()
        {
            KeyValuePair<Action, Action>[] made;
            lock (_made)
            {
                made = _made.ToArray();
                _made.Clear();
            }
            foreach (var item in made)
            {
                item.Value();
                if (item.Key.Target != this)
                {
                    item.Key();
                }
            }
        }
    }
}
