// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): there is one scene; loading another finishes at once.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) { Debug.Log("LoadScene " + sceneName); return new AsyncOperation { isDone = true }; }
    }
}
