/*
 * Fires camera target changes as one-shot events. On each frame it compares the root playable's
 * time with the time from the previous frame. For every clip whose start lies between the two, it
 * adds or removes that clip's target on ProCamera2D.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Playables;

public class PC2DAddOrRemoveCameraTargetMixerBehaviour : PlayableBehaviour
{
    float _currentTime = 0f;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        int clipsCount = playable.GetInputCount();
        Playable rootPlayable = playable.GetGraph().GetRootPlayable(0);
        float time = (float)rootPlayable.GetTime();

        for (int i = 0; i < clipsCount; i++)
        {
            ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour> inputPlayable =
                (ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>)playable.GetInput(i);
            PC2DAddOrRemoveCameraTargetBehaviour input = inputPlayable.GetBehaviour();

            // A clip fires when the previous time is at or before its start and the current time
            // is past it; e.g. a start of 2.0 triggers on a frame going from 1.98 to 2.01 and not
            // on later frames. Seeking back before the start makes it fire again.
            if (Application.isPlaying && _currentTime <= input.ClipStartTime && time > input.ClipStartTime)
            {
                if (input.action == PC2DAddOrRemoveCameraTarget.Add)
                {
                    ProCamera2D.Instance.AddCameraTarget(input.cameraTarget);
                }
                else
                {
                    ProCamera2D.Instance.RemoveCameraTarget(input.cameraTarget);
                }
            }
        }

        // Stored after the loop, so every clip compares against the same previous time.
        _currentTime = time;
    }
}
