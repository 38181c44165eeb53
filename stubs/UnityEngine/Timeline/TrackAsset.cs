// Stand-in for UnityEngine.Timeline's TrackAsset, TimelineClip and clip attributes.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public class TimelineClip
    {
        public double start { get; set; }
        public string displayName { get; set; }
        public Object asset { get; set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> _clips = new List<TimelineClip>();

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            TimelineClip clip = new TimelineClip { asset = new T(), displayName = typeof(T).Name };
            _clips.Add(clip);
            return clip;
        }

        public IEnumerable<TimelineClip> GetClips()
        {
            return _clips;
        }

        public abstract Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount);

        /// <summary>The track's mixer with each clip's playable connected to its input, in clip order.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable mixer = CreateTrackMixer(graph, owner, _clips.Count);
            for (int i = 0; i < _clips.Count; i++)
            {
                graph.Connect(((PlayableAsset)_clips[i].asset).CreatePlayable(graph, owner), 0, mixer, i);
            }
            return mixer;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackClipTypeAttribute : Attribute
    {
        /// <summary>
        /// The clip type is neither kept nor checked; in Unity this attribute limits which clips
        /// the track can create.
        /// </summary>
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }
}
