/*
 * Applies a persisted color palette to the camera background, several shared materials and the
 * skip button image. The selected index is stored in DataCache and restored in Awake.
 * SetLevelColor moves to the next palette in a cycle when it receives an out-of-range index, and
 * GetSelectedLevelColor clamps the index when reading.
 */
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Tools.Extensions;
using AlreNor.Services.DevTools.Cache;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
	public List<LevelColors> levelColors;

	public int NbLevelsToChange = 10;

	[Header("Camera/Images/Materials")]
	public Camera cameraBackground;
	public Material fadeBackGroundMaterial;
	public Material shadowsMaterial;
	public Material targetsBackgroundMaterial;
	public Material finishLightMaterial;
	public Material wallsReflectionMaterial;

	public Image skipButtonBG;
	
	public int selectedSkin { get; private set; }
	string selectedStringKey = "SelectedStringKey";
	
	void Awake()
	{
		selectedSkin = DataCache.GetValue(selectedStringKey, 0, false);
		SetLevelColor(selectedSkin);
	}

	public void SetLevelColor(int i = -1)
	{
		// -1 or any other out-of-range index means the next palette: with 4 palettes and
		// selectedSkin 3, i becomes (3+1)%4 = 0.
		if (i < 0 || i >= levelColors.Count)
		{
			i = ((selectedSkin + 1) % levelColors.Count);
		}

		selectedSkin = i;
		
		DataCache.CacheValue(selectedStringKey, i, -1, TIME_UNIT.Milliseconds, false);

		LevelColors colors = GetSelectedLevelColor();

		cameraBackground.backgroundColor = colors.CameraBackgroundColor;
		// These are material assets shared by every renderer that uses them, so each assignment
		// recolors all of those renderers at once.
		fadeBackGroundMaterial.color = colors.EffectBackgroundColor;
		shadowsMaterial.color = colors.ShadowColor;
		targetsBackgroundMaterial.color = colors.TargetsBackgroundColor;
		finishLightMaterial.color = colors.FinishLightColor;
		wallsReflectionMaterial.color = colors.WallsReflectionColor;

		skipButtonBG.color = colors.SkipButtonBGColor;
	}

	public LevelColors GetSelectedLevelColor()
	{
		// Clamped into [0, Count-1], so an index past the list maps to the last palette.
		return levelColors[
			Mathf.Max(0,
				Mathf.Min(levelColors.Count - 1, selectedSkin))];
	}
}

/// <summary>
/// Serializable so each palette can be edited inside the levelColors list in the inspector; it
/// holds one color for each target that SetLevelColor writes.
/// </summary>
[System.Serializable]
public class LevelColors
{
	public Color CameraBackgroundColor;
	public Color EffectBackgroundColor;
	public Color ShadowColor;
	public Color TargetsBackgroundColor;
	public Color FinishLightColor;
	public Color WallsReflectionColor;
	public Color SkipButtonBGColor;
}
