/*
 * Timeline track that accepts add or remove camera target clips and creates the mixer behaviour
 * that triggers them.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0f, 0.3403339f)]
[TrackClipType(typeof(PC2DAddOrRemoveCameraTargetClip))]
public class PC2DAddOrRemoveCameraTargetTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // Each clip asset gets its TimelineClip here so CreatePlayable can pass it on to the
        // behaviour, which reads its start time and renames it; clips of other asset types are
        // skipped.
        foreach (TimelineClip clip in GetClips())
        {
            PC2DAddOrRemoveCameraTargetClip playableAsset = clip.asset as PC2DAddOrRemoveCameraTargetClip;
            if (playableAsset != null)
            {
                playableAsset.ClipReference = clip;
            }
        }

        return ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>.Create(graph, inputCount);
    }
}
