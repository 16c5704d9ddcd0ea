/*
 * Holds a RawImage together with a path string, both stored exactly as passed to the constructor.
 */
using UnityEngine.UI;

class RawImageObj
{
    public RawImage image;
    public string _path;

    public RawImageObj(RawImage image, string _path)
    {
        this.image = image;
        this._path = _path;
    }
}
