/*
 * Per-clip timeline data naming a camera target and whether to add or remove it. The mixer reads
 * these values, and on graph start the clip's display name is set to match the chosen action.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class PC2DAddOrRemoveCameraTargetBehaviour : PlayableBehaviour
{
    public Transform cameraTarget;
    public PC2DAddOrRemoveCameraTarget action;

    public TimelineClip ClipReference { get; set; }

    public float ClipStartTime
    {
        get { return (float)ClipReference.start; }
    }

    public override void OnGraphStart(Playable playable)
    {
        ClipReference.displayName = action == PC2DAddOrRemoveCameraTarget.Add ? "Add Camera Target" : "Remove Camera Target";

        base.OnGraphStart(playable);
    }
}
