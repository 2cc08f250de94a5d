// Stand-in for the Spine animation runtime (Spine, Spine.Unity): SkeletonGraphic with an
// AnimationState. An animation lasts a stand-in duration (1 s unless the host sets one with
// SetDuration); Complete fires when the frames pass its end, each loop for a looping one.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        internal readonly string m_Name;
        internal float m_Time;
        internal float m_Duration;

        internal TrackEntry(string name, float duration)
        {
            m_Name = name;
            m_Duration = duration;
        }

        public bool Loop { get; internal set; }
        public override string ToString() => m_Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Complete;

        readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();
        readonly Dictionary<string, float> m_Durations = new Dictionary<string, float>();

        /// <summary>Host: how long the named animation lasts (1 s otherwise).</summary>
        public void SetDuration(string animationName, float seconds) => m_Durations[animationName] = seconds;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            float duration = m_Durations.TryGetValue(animationName, out var d) ? d : 1f;
            var entry = new TrackEntry(animationName, duration) { Loop = loop };
            m_Tracks[trackIndex] = entry;
            return entry;
        }

        public void Update(float delta)
        {
            foreach (var entry in new List<TrackEntry>(m_Tracks.Values))
            {
                float before = entry.m_Time;
                entry.m_Time += delta;
                if (entry.m_Duration <= 0) continue;
                int passed = (int)(entry.m_Time / entry.m_Duration) - (int)(before / entry.m_Duration);
                if (!entry.Loop)
                {
                    passed = before < entry.m_Duration && entry.m_Time >= entry.m_Duration ? 1 : 0;
                }
                for (int i = 0; i < passed; i++)
                {
                    Complete?.Invoke(entry);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        readonly AnimationState m_State = new AnimationState();
        public AnimationState AnimationState => m_State;
        void Update() => m_State.Update(Time.deltaTime);
    }
}
