/*
 * Estimates a point on a UI image's texture and returns it as a pixel offset from the texture's
 * center. CenterPosition takes the alpha-weighted centroid of every pixel of an Image's texture.
 * CenterPosition1 samples a RawImage's texture on a step-by-step grid, finds the opaque sample
 * around which a square of opaque samples grows largest, moves the flag there and returns the same
 * offset. Both read pixels with GetPixels, so the texture must be readable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class FindCenter : MonoBehaviour
{

    public Transform flag;
    
    /// <summary>
    /// One entry per grid cell, indexed [row][column]: x is the column, y the row, and z is 1 when
    /// the sampled pixel has any alpha and 0 otherwise.
    /// </summary>
    Vector3[][] sampleCenterPoint;
    /// <summary>
    /// Indexed [column][row], storing (column, row, growth count); cells that never grew stay all
    /// zero.
    /// </summary>
    Vector3[][] sampleCenterPointMaxR;
    /// <summary>
    /// Number of samples per side of the grid; perStepLength is recomputed from it on each call of
    /// CenterPosition1.
    /// </summary>
    public int step = 256;
    public int perStepLength = 1;
    void Start()
    {

    }

    public Vector2 CenterPosition()
    {
        // GetPixels returns rows from the bottom up, so i is the y coordinate counted from the
        // bottom and j the x coordinate.
        Texture2D tex = GetComponent<Image>().mainTexture as Texture2D;
        Color[] colors = tex.GetPixels();

        int height = tex.height;
        int width = tex.width;

        float sumX= 0;
        float sumY = 0;
        float sumColor = 0;
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                float thisColor = colors[i * width + j].a / 1;
                sumX += thisColor * j;
                sumY += thisColor * i;
                sumColor += thisColor;
            }
        }

        // A fully transparent texture gives 0/0, so NaN coordinates. Example: a 4x2 texture whose
        // only opaque pixel is (3,1) has centroid (3,1) and returns (3-2, 1-1) = (1,0), the halves
        // using integer division.
        float centroidX = sumX / sumColor;
        float centroidY = sumY / sumColor;
        return new Vector2(centroidX - width / 2, centroidY - height / 2);
    }

    public Vector2 CenterPosition1()
    {
        Texture2D tex = GetComponent<RawImage>().mainTexture as Texture2D;
        Color[] sourceColors = tex.GetPixels();

        // Copies the pixels into row lists so they can be indexed [row][column].
        List<List<Color>> pixline = new List<List<Color>>();
        List<Color> temp = new List<Color>();
        for (int i = 0; i < tex.width; i++)
        {
            temp.Add(Color.white);
        }
        // Each row array is width long, filled with the row's pixels.
        for (int i = 0; i < tex.height; i++)
        {
            var _temp = temp.ToArray();
            System.Array.Copy(sourceColors, i * tex.width, _temp, 0, tex.width);
            pixline.Add(_temp.ToList());
        }
        // The grid is square in pixels, so a texture wider than tall gets transparent rows above it.
        for (int i = tex.height; i < tex.width; i++)
        {
            pixline.Add(new List<Color>(new Color[tex.width]));
        }

        // Integer division: a 1000-wide texture with step 256 gives 3 pixels per sample, so the
        // grid covers 768 pixels; a texture narrower than step gives 0, and every sample then
        // reads pixel [0][0].
        perStepLength = Mathf.FloorToInt(tex.width / step);
        List<Vector3> vec3List = new List<Vector3>();
        for (int i = 0; i < step; i++)
        {
            vec3List.Add(Vector3.zero);
        }
        List<Vector3[]> allvec3List = new List<Vector3[]>();
        // Each ToArray call makes a fresh array, so the rows don't share storage.
        for(int i = 0; i < step; i++)
        {
            allvec3List.Add(vec3List.ToArray());
        }
        sampleCenterPoint = allvec3List.ToArray();

        vec3List = new List<Vector3>();
        for (int i = 0; i < step; i++)
        {
            vec3List.Add(Vector3.zero);
        }
        allvec3List = new List<Vector3[]>();
        for (int i = 0; i < step; i++)
        {
            allvec3List.Add(vec3List.ToArray());
        }
        sampleCenterPointMaxR = allvec3List.ToArray();
        for (int i = 0; i < step; i++)
        {
            for (int j = 0; j < step; j++)
            {
                if (pixline[i * perStepLength][j * perStepLength].a > 0)
                {
                    sampleCenterPoint[i][j] = new Vector3(j, i, 1);
                }
                else
                {
                    sampleCenterPoint[i][j] = new Vector3(j, i, 0);
                }
            }
        }
        for (int j = 0; j < step; j++)
        {
            for (int i = 0; i < step; i++)
            {
                int loop = 1;
                // Grows a square ring around each opaque sample until one of the eight ring points
                // is transparent or the ring leaves the grid.
                if (sampleCenterPoint[j][i].z > 0)
                {
                    while (true)
                    {
                        Vector3 v1 = sampleCenterPoint[j][i] + (1 * loop) * Vector3.up;
                        Vector3 v2 = sampleCenterPoint[j][i] + (1 * loop) * Vector3.down;
                        Vector3 v3 = sampleCenterPoint[j][i] + (1 * loop) * Vector3.left;
                        Vector3 v4 = sampleCenterPoint[j][i] + (1 * loop) * Vector3.right;
                        Vector3 v5 = sampleCenterPoint[j][i] + (1 * loop) * Vector3.one;
                        Vector3 v6 = sampleCenterPoint[j][i] + (1 * loop) * new Vector3(-1, 1, 0);
                        Vector3 v7 = sampleCenterPoint[j][i] + (1 * loop) * new Vector3(-1, -1, 0);
                        Vector3 v8 = sampleCenterPoint[j][i] + (1 * loop) * new Vector3(1, -1, 0);

                        // Stops when the ring would leave the grid or when the product of the
                        // eight alpha values is zero, that is when any ring point is transparent.
                        if (i < loop || j < loop || i + loop >= step || j + loop >= step ||
                            pixline[((int)v1.y) * perStepLength][((int)v1.x) * perStepLength].a *
                            pixline[((int)v2.y) * perStepLength][((int)v2.x) * perStepLength].a *
                            pixline[((int)v3.y) * perStepLength][((int)v3.x) * perStepLength].a *
                            pixline[((int)v4.y) * perStepLength][((int)v4.x) * perStepLength].a *
                            pixline[((int)v5.y) * perStepLength][((int)v5.x) * perStepLength].a *
                            pixline[((int)v6.y) * perStepLength][((int)v6.x) * perStepLength].a *
                            pixline[((int)v7.y) * perStepLength][((int)v7.x) * perStepLength].a *
                            pixline[((int)v8.y) * perStepLength][((int)v8.x) * perStepLength].a == 0)
                        {
                            break;
                        }
                        loop += 1;

                        // Written after the increment, so a cell whose first ring passes gets z 2;
                        // a cell whose first ring fails stays at zero and can never be chosen
                        // below.
                        sampleCenterPointMaxR[i][j] = new Vector3(i, j, loop);
                    }
                }
            }
        }
        // Keeps the first cell with the largest z in scan order; if no cell grew, max stays zero
        // and the result is the grid origin minus half the texture size, e.g. (-256,-256) for
        // 512x512.
        Vector3 max = Vector3.zero;
        sampleCenterPointMaxR.ToList().ForEach(a =>
        {
            a.ToList().ForEach(v =>
            {
                if (v.z > max.z)
                {
                    max = v;
                }
            });
        });

        // Turns the grid cell back into pixels and offsets by half the texture size; flag must be
        // assigned and carry a RectTransform.
        flag.GetComponent<RectTransform>().anchoredPosition = new Vector2(max.x * perStepLength -  tex.width / 2, max.y * perStepLength -  tex.height / 2);
        return new Vector2(max.x * perStepLength - tex.width / 2, max.y * perStepLength - tex.height / 2);
    }
}
