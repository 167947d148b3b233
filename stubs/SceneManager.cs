// The Unity stand-in's scene manager: the host registers how the scenes are built.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static Action<string> SceneBuilder;
    public static string LoadedScene { get; private set; }
    internal static List<GameObject> Objects = new List<GameObject>();

    // The dropped objects are left inactive, as if destroyed.
    public static void LoadScene(string sceneName)
    {
        Objects.ForEach(o => o.SetActive(false));
        Objects.Clear();
        LoadedScene = sceneName;
        SceneBuilder(sceneName);
    }
}
