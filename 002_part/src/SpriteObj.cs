/*
 * Pairs a sprite with a path string; the constructor only stores both.
 */
using UnityEngine;

class SpriteObj {
    public Sprite sp;
    public string _path;

    public SpriteObj(Sprite sp, string _path) {
        this.sp = sp;
        this._path = _path;
    }
}
