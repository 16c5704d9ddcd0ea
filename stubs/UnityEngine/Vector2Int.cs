// Stand-in for UnityEngine.Vector2Int (Unity engine API, not rebuilt here): the members this project calls, with Unity's formulas.

namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
