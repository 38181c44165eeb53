/*
 * Timeline clip asset that builds a behaviour from its template for each graph. It then fills the
 * copy with the resolved scene transform and with the TimelineClip that the track stored in
 * ClipReference.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class PC2DAddOrRemoveCameraTargetClip : PlayableAsset, ITimelineClipAsset
{
    public ExposedReference<Transform> cameraTarget;
    public PC2DAddOrRemoveCameraTargetBehaviour template = new PC2DAddOrRemoveCameraTargetBehaviour();

    public TimelineClip ClipReference { get; set; }
    public ClipCaps clipCaps { get { return ClipCaps.None; } }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // ScriptPlayable.Create clones the template, so per-graph values are written to the clone
        // returned by GetBehaviour and not to template.
        var playable = ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>.Create(graph, template);

        PC2DAddOrRemoveCameraTargetBehaviour clone = playable.GetBehaviour();
        clone.ClipReference = ClipReference;
        clone.cameraTarget = cameraTarget.Resolve(graph.GetResolver());

        return playable;
    }
}
