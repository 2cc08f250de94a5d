/*
 * Moves work onto Unity's main thread and schedules delayed work in frame time. Loom's static
 * queue can be filled from any thread under a lock; the singleton's Update empties it and runs
 * each action once. Timer keeps its entries in an instance list and fires them from its Update,
 * adding up Time.deltaTime in milliseconds, so its timeouts pause whenever game time does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calveno
{
    /// <summary>Runs actions queued from any thread on the main thread, in order, in the next frame.</summary>
    public class Loom : MonoSingleton<Loom>
    {
        /// <summary>
        /// The queue is static and locked, so other threads can queue work whether or not an
        /// instance exists yet. Each item pairs an action with the argument it is called with.
        /// </summary>
        private static readonly List<KeyValuePair<Action<object>, object>> _queue = new List<KeyValuePair<Action<object>, object>>();

        protected override void Init() { }

        public static void QueueOnMainThread(Action<object> action, object param)
        {
            lock (_queue)
            {
                _queue.Add(new KeyValuePair<Action<object>, object>(action, param));
            }
            // Only an instance's Update empties the queue, so Instance is read here and the value
            // discarded.
            _ = Instance;
        }

        void Update()
        {
            KeyValuePair<Action<object>, object>[] actions;
            lock (_queue)
            {
                // The queue is copied and cleared under the lock, and the actions run outside it.
                // Actions queued while they run therefore wait for the next frame, and no lock is
                // held during user code.
                actions = _queue.ToArray();
                _queue.Clear();
            }
            foreach (var item in actions)
            {
                item.Key(item.Value);
            }
        }
    }

    /// <summary>Timeouts counted in frame time, run on the main thread.</summary>
    public class Timer : MonoSingleton<Timer>
    {
        class Entry
        {
            public long id;
            public float ms;
            public float elapsed;
            public int times;
            public Action action;
        }

        private static long _nextId;
        private readonly List<Entry> _entries = new List<Entry>();

        protected override void Init() { }

        /// <summary>Runs the action times times, ms apart; returns its nonzero id.</summary>
        public static long SetTimeout(float ms, Action action, int times = 1)
        {
            // Ids start at 1 and only grow, so 0 never names a timer.
            var entry = new Entry { id = ++_nextId, ms = ms, times = times, action = action };
            Instance._entries.Add(entry);
            return entry.id;
        }

        public static void ClearTimeout(long id)
        {
            Instance._entries.RemoveAll(e => e.id == id);
        }

        void Update()
        {
            // Iterating a snapshot lets actions add or clear timers mid-loop. The Contains check
            // below stops an entry that was cleared during this frame from firing again.
            foreach (var entry in _entries.ToArray())
            {
                entry.elapsed += Time.deltaTime * 1000;
                // The loop catches up within one frame. With ms 100, times 3 and a 250 ms frame,
                // it fires twice and leaves 50 ms elapsed. With ms 0, all the runs fire in the
                // same frame. An entry with times of 0 or less never fires and stays in the list.
                while (entry.times > 0 && entry.elapsed >= entry.ms && _entries.Contains(entry))
                {
                    entry.elapsed -= entry.ms;
                    entry.times--;
                    if (entry.times == 0)
                    {
                        // The entry is removed before its last action runs, so that action already
                        // finds the timer gone.
                        _entries.Remove(entry);
                    }
                    entry.action();
                }
            }
        }
    }
}
