// Stand-in for Unity's SceneManager: scenes are builders that the host registered by name. A load takes
// place at the start of the next frame; Single destroys every object not kept by DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        static bool Exists(string sceneName)
        {
            if (Runtime.s_Scenes.ContainsKey(sceneName))
                return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Exists(sceneName))
                Runtime.s_PendingLoads.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Exists(sceneName))
                return null;
            var op = new AsyncOperation { m_Scene = sceneName, m_Mode = mode };
            Runtime.s_SceneOps.Add(op);
            return op;
        }
    }
}
