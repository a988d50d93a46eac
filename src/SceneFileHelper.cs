/*
 * Builds the scene-browser entry list from file paths, taken either from a local folder listing or
 * from a list of server paths. GenerateOptionData is the shared step: it keeps paths whose
 * extension is loadable, derives the display name, applies an optional search filter and reads the
 * write time. SortOptions orders a list by name or by newest date first. FilterSceneList narrows
 * an existing list into newly created entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class SceneFileHelper
{
  public static List<SceneFilesBrowseView.SceneOptionData> GetLocalSavedSceneFiles(
    SceneSortOrder order,
    string searchPattern = null,
    string path = null)
  {
    // A null path falls back to the scenes folder. Directory.GetFiles lists only the files
    // directly in that folder, not those in subfolders.
    string location = path ?? CameraController.GetScenesFolder();
    string[] files = (string[]) null;
    if (files == null)
      files = Directory.GetFiles(location);
    // loadableExts is a comma-separated list. Each entry is matched exactly against
    // Path.GetExtension, which includes the leading dot, so an entry must carry the dot and match
    // case.
    string[] exts = CameraController.loadableExts.Split(',');
    return SceneFileHelper.GenerateOptionData(files, exts, order, searchPattern);
  }

  public static List<SceneFilesBrowseView.SceneOptionData> GetScenesFromServerPath(
    string[] serverPaths,
    SceneSortOrder sortOrder,
    bool isAutoSave = false,
    string originalSceneFileName = "")
  {
    string[] loadableExts = CameraController.loadableExts.Split(',');
    SceneSortOrder order = sortOrder;
    // The autosave flag passes through unchanged, and no search filter is applied to server paths.
    int num = isAutoSave ? 1 : 0;
    string originalSceneFileName1 = originalSceneFileName;
    return SceneFileHelper.GenerateOptionData(serverPaths, loadableExts, order, isAutoSave: ((num != 0 ? 1 : 0) != 0), originalSceneFileName: originalSceneFileName1);
  }

  public static void SortSceneList(
    SceneSortOrder sortOrder,
    ref List<SceneFilesBrowseView.SceneOptionData> allScenes)
  {
    SceneSortOrder order = sortOrder;
    SceneFileHelper.SortOptions(ref allScenes, order);
  }

  public static List<SceneFilesBrowseView.SceneOptionData> FilterSceneList(
    List<SceneFilesBrowseView.SceneOptionData> scenes,
    string searchPattern)
  {
    // A null input gives null, not an empty list. Each match is passed through
    // SceneOptionData.Create rather than added as it is.
    if (scenes == null)
      return (List<SceneFilesBrowseView.SceneOptionData>) null;
    List<SceneFilesBrowseView.SceneOptionData> sceneOptionDataList = new List<SceneFilesBrowseView.SceneOptionData>();
    for (int index = 0; index < scenes.Count; ++index)
    {
      if (scenes[index].Matches(searchPattern))
      {
        SceneFilesBrowseView.SceneOptionData sceneOption = SceneFilesBrowseView.SceneOptionData.Create(scenes[index]);
        sceneOptionDataList.Add(sceneOption);
      }
    }
    return sceneOptionDataList;
  }

  public static List<SceneFilesBrowseView.SceneOptionData> GenerateOptionData(
    string[] files,
    string[] exts,
    SceneSortOrder order,
    string searchPattern = null,
    bool isAutoSave = false,
    string originalSceneFileName = "")
  {
    List<SceneFilesBrowseView.SceneOptionData> options = new List<SceneFilesBrowseView.SceneOptionData>();
    for (int index = 0; index < files.Length; ++index)
    {
      string extension = Path.GetExtension(files[index]);
      int num = Array.IndexOf<string>(exts, extension);
      string name = "";
      if (num >= 0)
      {
        // A file whose extension is first in the list has that extension stripped from its display
        // name; any later extension keeps the full file name. For example, a path ending scene.x
        // gives the name scene when .x is first in the list, and scene.x when it is second.
        name = num != 0 ? Path.GetFileName(files[index]) : Path.GetFileNameWithoutExtension(files[index]);
        // An empty name, as from a path that is only an extension such as .x, is skipped.
        if (name.Length > 0)
        {
          // Matching runs on the unescaped name, so the search tests the same text that is stored
          // as the entry's name.
          name = name.UnescapeFilename();
          if (SceneFileHelper.MatchesSearchPattern(name, searchPattern))
          {
            // If the write time cannot be read, the error is logged and the entry is kept with the
            // minimum DateTime, which puts it last in a date sort.
            DateTime lastWriteTime = new DateTime(0L);
            try
            {
              lastWriteTime = File.GetLastWriteTime(files[index]);
            }
            catch (Exception ex)
            {
              Utils.LogError("GenerateOptionData(): GetLastWriteTime(" + files[index] + ") threw exception: " + ex.ToString());
            }
            options.Add(SceneFilesBrowseView.SceneOptionData.Create(name, (string) null, lastWriteTime, (object) files[index], isAutoSave, originalSceneFileName));
          }
        }
      }
    }
    // Only a name order sorts here. Any other order leaves entries in input order, so sorting by
    // date needs a later SortOptions call.
    if (order == SceneSortOrder.Name)
      SceneFileHelper.SortOptions(ref options, SceneSortOrder.Name);
    return options;
  }

  public static void SortOptions(
    ref List<SceneFilesBrowseView.SceneOptionData> options,
    SceneSortOrder order)
  {
    if (options == null)
      return;
    if (order == SceneSortOrder.Name)
      options.Sort(new Comparison<SceneFilesBrowseView.SceneOptionData>(SceneFileHelper.CompareByName));
    else
      options.Sort(new Comparison<SceneFilesBrowseView.SceneOptionData>(SceneFileHelper.CompareByDate));
  }

  private static int CompareByName(
    SceneFilesBrowseView.SceneOptionData data1,
    SceneFilesBrowseView.SceneOptionData data2)
  {
    // Main names compare case-insensitively in the current culture, and only a tie lets subName
    // decide, with a null subName first. Example: main names Plan and plan with subNames null and
    // B give -1. Equal subNames, both null included, leave 0.
    int num = string.Compare(data1.mainName, data2.mainName, StringComparison.CurrentCultureIgnoreCase);
    if (num == 0 && data1.subName != data2.subName)
    {
      if (data1.subName == null)
        num = -1;
      else if (data2.subName == null)
        num = 1;
      else
        num = string.Compare(data1.subName, data2.subName, StringComparison.CurrentCultureIgnoreCase);
    }
    return num;
  }

  private static int CompareByDate(
    SceneFilesBrowseView.SceneOptionData data1,
    SceneFilesBrowseView.SceneOptionData data2)
  {
    // Negating the comparison puts the newest date first.
    return -data1.date.CompareTo(data2.date);
  }

  public static bool MatchesSearchPattern(string text, string searchPattern)
  {
    // A null or empty pattern matches everything. Otherwise this is a case-insensitive substring
    // test, so the pattern lan matches Floor Plan.
    if (string.IsNullOrEmpty(searchPattern))
      return true;
    return text.ToLower().IndexOf(searchPattern.ToLower(), StringComparison.CurrentCultureIgnoreCase) >= 0;
  }
}
