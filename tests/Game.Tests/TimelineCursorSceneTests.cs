using AlreNor.Services.DevTools.SceneNavigation.Unity;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The camera-target timeline track, the VR cursor and the scene button, on the engine stand-in.</summary>
public class TimelineCursorSceneTests
{
    /// <summary>
    /// Creates a clip that starts at the given time, with its template action and camera-target
    /// default set, so the track acts when playback crosses that start.
    /// </summary>
    private static void AddClip(PC2DAddOrRemoveCameraTargetTrack track, double start, PC2DAddOrRemoveCameraTarget action, Transform target)
    {
        TimelineClip clip = track.CreateClip<PC2DAddOrRemoveCameraTargetClip>();
        clip.start = start;
        PC2DAddOrRemoveCameraTargetClip asset = (PC2DAddOrRemoveCameraTargetClip)clip.asset;
        asset.template.action = action;
        asset.cameraTarget.defaultValue = target;
    }

    [Fact]
    public void G11_CameraTargets_OnTimeline()
    {
        TestHost.Fresh();
        GameObject cameraObject = new GameObject("Main Camera");
        ProCamera2D proCamera = cameraObject.AddComponent<ProCamera2D>();
        Transform target = new GameObject("Target").transform;

        PC2DAddOrRemoveCameraTargetTrack track = new PC2DAddOrRemoveCameraTargetTrack();
        AddClip(track, 1, PC2DAddOrRemoveCameraTarget.Add, target);
        AddClip(track, 2, PC2DAddOrRemoveCameraTarget.Remove, target);
        PlayableGraph graph = PlayableGraph.Create();
        track.CreatePlayable(graph, cameraObject);
        graph.Play();

        // Evaluate advances by the given delta. 0.5 reaches 0.5 s, before the Add clip at 1 s; 0.6
        // reaches 1.1 s and adds the target; 0.5 reaches 1.6 s with no change; and the last 0.5
        // reaches 2.1 s, past the Remove clip at 2 s.
        graph.Evaluate(0.5f);
        Assert.Empty(proCamera.CameraTargets);
        graph.Evaluate(0.6f);
        Assert.Equal(new[] { target }, proCamera.CameraTargets);
        // A frame that crosses no clip start changes nothing.
        graph.Evaluate(0.5f);
        Assert.Equal(new[] { target }, proCamera.CameraTargets);
        graph.Evaluate(0.5f);
        Assert.Empty(proCamera.CameraTargets);
    }

    [Fact]
    public void G12_VRCursor_FollowsMouse_EnterExitClick()
    {
        TestHost.Fresh();
        VRCursor cursor = new GameObject("Cursor").AddComponent<VRCursor>();
        cursor.xSens = 0.5f;
        cursor.ySens = 0.5f;
        cursor.transform.position = new Vector3(0, 0, 5);
        GameObject item = new GameObject("Item");
        Collider collider = item.AddComponent<Collider>();
        int clicks = 0;
        item.AddComponent<Button>().onClick.AddListener(() => clicks++);

        // With the button up, one frame moves the cursor from the mouse position scaled by the
        // sensitivities. z stays 5, and the input module reports the same position.
        StandIn.SetMouseButton(false, new Vector3(300, 500, 0));
        StandIn.Step(1f / 60);
        Assert.Equal(new Vector3(150, 249, 5), cursor.transform.position);
        Assert.Equal(new Vector3(150, 249, 5), VRInputModule.cursorPosition);

        // Trigger messages are sent by hand. Enter logs the item's name, and a press on the next
        // frame clicks the item once.
        cursor.gameObject.SendMessage("OnTriggerEnter", collider);
        Assert.Contains(TestHost.Logs, line => line.Contains("enter Item"));
        StandIn.SetMouseButton(true, new Vector3(300, 500, 0));
        StandIn.Step(1f / 60);
        Assert.Equal(1, clicks);

        // After the exit a press clicks nothing.
        cursor.gameObject.SendMessage("OnTriggerExit", collider);
        Assert.Contains(TestHost.Logs, line => line.Contains("exit Item"));
        // The button is released first, so the second press is a fresh press rather than a held
        // one.
        StandIn.SetMouseButton(false, new Vector3(300, 500, 0));
        StandIn.Step(1f / 60);
        StandIn.SetMouseButton(true, new Vector3(300, 500, 0));
        StandIn.Step(1f / 60);
        Assert.Equal(1, clicks);
        // None of these steps may log an exception.
        Assert.DoesNotContain(TestHost.Logs, line => line.Contains("Exception"));
    }

    [Fact]
    public void G13_SceneButton_LoadsItsScene()
    {
        TestHost.Fresh();
        StandIn.AddScene("Credits", () => new GameObject("CreditsRoot"));
        GameObject buttonObject = new GameObject("CreditsButton");
        buttonObject.AddComponent<GoToSceneComponent>().TargetSceneName = "Credits";
        // One frame lets the component's Start run before the button is looked up.
        StandIn.Step(1f / 60);

        // Start added the Button the component clicks through.
        Button button = buttonObject.GetComponent<Button>();
        Assert.NotNull(button);
        Assert.Null(GameObject.Find("CreditsRoot"));
        button.onClick.Invoke();

        // Loading is asynchronous, so the test waits up to 2 s for the scene root to appear.
        Assert.True(TestHost.Run(() => GameObject.Find("CreditsRoot") != null, 2));
    }
}
