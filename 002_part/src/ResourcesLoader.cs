/*
 * Wraps Unity's Resources.Load. Texture paths have their file extension removed first, because
 * Resources paths are written without one.
 */
using System;
using System.IO;
using UnityEngine;

public class ResourcesLoader
{
    static ResourcesLoader instance = new ResourcesLoader();
    public static ResourcesLoader Instance
    {
        get
        {
            return ResourcesLoader.instance;
        }
    }

    public T Load<T>(string _path) where T:UnityEngine.Object
    {
        return Resources.Load<T>(_path);
    }

    public Texture2D LoadTexture2D(string _path)
    {
        //去掉后缀
        string extension = Path.GetExtension(_path);
        if (string.IsNullOrEmpty(extension))
        {
            return Resources.Load<Texture2D>(_path);
        }
        // For example, "Icons/hat.png" becomes "Icons/hat".
        return Resources.Load<Texture2D>(_path.Replace(extension,""));
    }
}
