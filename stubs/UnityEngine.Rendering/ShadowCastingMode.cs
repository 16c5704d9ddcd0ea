// Stand-in for UnityEngine.Rendering (Unity engine, not rebuilt here). The project's files only name
// this namespace in a using line and use nothing from it; it holds this one plain type so that the
// namespace exists.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}
