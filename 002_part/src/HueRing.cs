/*
 * Fills the texture of the attached RawImage, or else of the Image's sprite, with a hue ring.
 * Pixels whose normalized distance from the center lies between 1 - RingLen and 1 get a color
 * whose hue follows their angle around the center. All other pixels become transparent. This runs
 * once in Start and rewrites the texture in place with SetPixels and Apply.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HueRing : MonoBehaviour
{
    // 放置texture
    private Texture2D _texture;
    //外环大小
    private float RingLen = 0.3f;
    public float RINGLEN { get => RingLen; }
    RectTransform hueRect;
    //判断是否在环范围内的函数
    bool IsInHueRing(Vector3 pointPos)
    {
        var vec = (Vector2)pointPos - hueRect.rect.center;
        //缩放为0~1的比例,因为是正圆比例为1:1直接用2除即可

        var backVec = new Vector2(vec.x * 2 / hueRect.rect.width, vec.y * 2 / hueRect.rect.height);
        var backNum = backVec.magnitude;

        // With RingLen 0.3, a point at normalized radius 0.85 falls inside the ring (0.7..1), and
        // one at 0.5 does not.
        return backNum >= 1 - RingLen && (backNum <= 1);
    }
    // Start is called before the first frame update
    void Start()
    {
        hueRect = transform.GetComponent<RectTransform>();

        var rawImage = transform.GetComponent<RawImage>();
        var img = transform.GetComponent<Image>();
        _texture = rawImage?.texture as Texture2D;
        _texture = _texture ?? img?.sprite?.texture;
        _texture?.GetPixels();
        int index = 0;

        if (_texture)
        {
            //导出透明rgba颜色
            var colorZero = new Color(0, 0, 0, 0);

            float h, s, v;
            //定义一个起点o
            float pointStart = 0;
            //把红色通道RGB转换到HSV空间
            Color.RGBToHSV(Color.red, out h, out s, out v);

            //设置一个空数组来存放得到的颜色值
            var setColors = new List<Color>();
            //得到中心坐标
            var centerV3 = new Vector3(_texture.width / 2, _texture.height / 2, 0);

            //移动矩阵
            var matri4x4 = Matrix4x4.Translate(Vector3.zero - centerV3);

            for (int i = 0; i < _texture.height; i++)
            {
                //4象限旋转角度改变,以中点为界限
                pointStart = i <= _texture.height / 2 ? 360 : 0;

                for (int j = 0; j < _texture.width; j++)
                {
                    //坐标进行改变转到中心点为原点的,也可以用向量减法
                    var vec3 = matri4x4.MultiplyPoint(new Vector3(j, i));

                    //判断坐标是否在环内
                    if (IsInHueRing(vec3))
                    {
                        //y轴反方向,和颜色相关的角度,和向右的向量做内积反余
                        var angle = Mathf.Acos(Vector3.Dot(vec3.normalized, Vector3.right)) * 180 / Mathf.PI;
                        //取绝对值
                        angle = Mathf.Abs(angle -= pointStart);
                        // Acos only yields 0..180, so rows in the lower half use pointStart 360 to
                        // spread their angles over 180..360. With red's hue of 0, a pixel straight
                        // below the center gives |90 - 360| = 270, which is hue 0.75.
                        var calcul = Color.HSVToRGB((h + angle) / 360, s, v);

                        //存储颜色数组
                        setColors.Add(calcul);
                    }
                    else
                    {
                        //全透明
                        setColors.Add(colorZero);
                    }

                    index++;

                }
            }
            // One color was added per pixel, row by row from the bottom row, which matches
            // SetPixels' layout.
            _texture.SetPixels(setColors.ToArray());
            _texture.Apply();
        }
    }
}
