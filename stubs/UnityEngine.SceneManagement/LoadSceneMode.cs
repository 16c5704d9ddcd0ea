// Stand-in for UnityEngine.SceneManagement (Unity engine, not rebuilt here). The project's files only
// name this namespace in a using line and call nothing from it; it holds this one plain type so that
// the namespace exists. (No `Scene` type here: it would clash with UnityEngine.StandIn.Scene.)
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }
}
