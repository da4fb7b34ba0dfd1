/*
 * Tracks a named group of scenes and raises OnScenesLoadingCompletion with the group name once
 * every listed scene has been marked loaded. Both constructors add one not-yet-loaded entry per
 * scene name; the tuple overload drops the load mode. Callers report each load through
 * SceneLoaded, which flags the matching entry and rechecks the whole list.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Models.Models
{

/// <summary>
/// Raises OnScenesLoadingCompletion once every listed scene has been reported loaded.
/// </summary>
public class ScenesGroupLoading
{
    private string _scenesGroupName;
    public event Action<string> OnScenesLoadingCompletion;

    private List<SceneLoadedItem> _scenesLoaded = new();

    public ScenesGroupLoading(string scenesGroupName, params string[] sceneNames)
    {
        _scenesGroupName = scenesGroupName;
        foreach (var scene in sceneNames)
        {
            _scenesLoaded.Add(new SceneLoadedItem { SceneName = scene, IsLoaded = false });
        }
    }

    public ScenesGroupLoading(string scenesGroupName, params Tuple<string, LoadSceneMode>[] sceneNames)
    {
        _scenesGroupName = scenesGroupName;
        foreach (var scene in sceneNames)
        {
            _scenesLoaded.Add(new SceneLoadedItem { SceneName = scene.Item1, IsLoaded = false });
        }
    }

    public void SceneLoaded(string sceneName)
    {
        // Find takes the first match, so a name listed twice flags only one entry and completion
        // never fires; unknown names are ignored.
        var sceneLoadedItem = _scenesLoaded.Find(x => x.SceneName == sceneName);
        if (sceneLoadedItem != null)
        {
            sceneLoadedItem.IsLoaded = true;
            TryNotifyScenesLoadingCompletion();
        }
    }

    private void TryNotifyScenesLoadingCompletion()
    {
        if (_scenesLoaded != null)
        {
            // Flags are never reset, so once all scenes are loaded, any later report for a listed
            // scene raises the event again.
            bool allScenesLoaded = _scenesLoaded.Count == _scenesLoaded.FindAll(x => x.IsLoaded).Count;
            if (allScenesLoaded)
            {
                OnScenesLoadingCompletion?.Invoke(_scenesGroupName);
            }
        }
    }
}

public class SceneLoadedItem
{
    public string SceneName { get; set; }
    public bool IsLoaded { get; set; }
}
}
