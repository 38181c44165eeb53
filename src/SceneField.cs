using UnityEngine;

/// <summary>
/// Serializable wrapper around a scene name that can be used wherever a string is expected.
/// </summary>
[System.Serializable]
public class SceneField : ISerializationCallbackReceiver {

    // What we're really storing.
    [SerializeField, HideInInspector]
    private string sceneName = string.Empty;

    /// <summary>
    /// Converting a null SceneField throws. An unset one yields an empty string.
    /// </summary>
    public static implicit operator string(SceneField sceneField) {
        return sceneField.sceneName;
    }

    public void OnBeforeSerialize() {
        // Nothing done here.
    }

    public void OnAfterDeserialize() {
        // Nothing done here.
    }
}
