using System.Collections.Generic;
using UnityEngine;

public static class IFCTestAutomaticLOD
{
    /// <summary>
    /// Coverage per level works out to sliderVal raised to this power, e.g. with 4 levels: 1,
    /// 0.178, 0.0156, 0.00024.
    /// </summary>
    private const float COVERAGEPOWER = 6; // Changing this value will affect the ideal LOD respective to the camera's distance from the object. The higher the value, the more exponentially screen coverage will decrease at each LOD level.

    /**
	* @brief Adds auto LOD to ALL mesh renderers found on the object and all children.  For individual IFC shapes, this should be overkill, and instead should only modify built meshes / submeshes that are > X verts.
	**/
    public static void AddAutoLODToAllMeshRenderers(UnityEngine.GameObject go, int levels = 4)
    {
        // A null object returns before any component is added.
        if (go == null)
            return;
        AutomaticLOD a = go.AddComponent<AutomaticLOD>();

        List<AutomaticLOD.LODLevelData> lodLevels = CreateDefaultLODLevelDataList(levels);

        a.SetLODLevels(lodLevels, AutomaticLOD.EvalMode.CameraDistance, 1000.0f, true);
        a.ComputeLODData(true, null);
        a.ComputeAllLODMeshes(true, null);
        a.SetAutomaticCameraLODSwitch(true);
    }

    private static List<AutomaticLOD.LODLevelData> CreateDefaultLODLevelDataList(int levels, float levelCamDistance = 100.0f)
    {
        // Zero levels yields null rather than an empty list; a negative count skips the loop and
        // yields an empty list.
        if (levels == 0)
        {
            return null;
        }
        else
        {
            List<AutomaticLOD.LODLevelData> list = new List<AutomaticLOD.LODLevelData>();

            for (int i = 0; i < levels; i++)
            {
                AutomaticLOD.LODLevelData a = new AutomaticLOD.LODLevelData();

                // Runs from 1 down to 1/levels, e.g. 4 levels gives 1, 0.75, 0.5, 0.25; it is also
                // the vertex fraction below.
                float sliderVal = (float)(levels - i) / levels;

                a.m_fScreenCoverage = SliderToScreenCoverage(1.0f - (sliderVal));
                // Level 0 gets distance 0; later levels step by levelCamDistance, e.g. 0, 100,
                // 200, 300.
                a.m_fMaxCameraDistance = (i == 0) ? 0 : i * levelCamDistance;
                a.m_fMeshVerticesAmount = (sliderVal);
                a.m_mesh = null;
                a.m_bUsesOriginalMesh = false;
                a.m_nColorEditorBarIndex = i;

                list.Add(a);
            }
            return list;
        }
    }

    private static float SliderToScreenCoverage(float fSlider)
    {
        return Mathf.Pow((1.0f - fSlider), (float)COVERAGEPOWER);
    }
}
