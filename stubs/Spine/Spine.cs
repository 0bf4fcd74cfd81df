// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonAnimation keeps an AnimationState
// whose tracks play by name. Nothing is rendered: SetAnimation raises Start at once, then
// Complete and End on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string Name { get; private set; }
        public Animation(string name) { Name = name; }
    }

    public class Event
    {
        public string Name { get; private set; }
        public Event(string name) { Name = name; }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public float TimeScale { get; set; } = 1f;
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // Any name is accepted here, unlike Spine, which throws when the skeleton data has no
            // animation of that name; a looping track also raises Complete only once.
            TrackEntry entry = new TrackEntry { Animation = new Animation(animationName), Loop = loop };
            tracks[trackIndex] = entry;
            Start?.Invoke(this, trackIndex);
            Engine.Post(() =>
            {
                if (!tracks.TryGetValue(trackIndex, out TrackEntry cur) || cur != entry) return;
                Complete?.Invoke(this, trackIndex, 1);
                if (!loop) End?.Invoke(this, trackIndex);
            });
            return entry;
        }
        public TrackEntry GetCurrent(int trackIndex) { return tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null; }
        public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public string AnimationName;
        public bool loop;
        [NonSerialized] Spine.AnimationState mState;
        public Spine.AnimationState state { get { return mState ?? (mState = new Spine.AnimationState()); } }
    }
}
