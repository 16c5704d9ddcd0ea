/*
 * Reads local files for the other loaders: it checks that a file exists, reads XML as raw text,
 * and decodes image bytes into a Texture2D. One shared instance is reached through Instance. The
 * coroutines build StreamingAssets or Resources paths and send UnityWebRequests for them.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class FileLoader
{
    static FileLoader instance = new FileLoader();
    public static FileLoader Instance
    {
        get
        {
            return FileLoader.instance;
        }
    }

    public bool Exists(string _path)
    {
        return File.Exists(_path);
    }

    public Texture2D LoadTexture2D(string _path)
    {
        // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image's width and height.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(_path));
        texture.Apply();
        return texture;
    }

    public string LoadXml(string _path)
    {
        return File.ReadAllText(_path);
    }

    public void GetTexture()
    {
    }

    IEnumerator SetSprite(SpriteObj obj)
    {
        yield return null;
    }

    IEnumerator LoadTexture(object obj)
    {
        // Only format indices 0 and 2 are used, so the empty argument is ignored and the path
        // becomes streamingAssetsPath/houpian.png.
        string _path = string.Format("{0}/{2}.png", Application.streamingAssetsPath, "", "houpian");

        var request = UnityWebRequestTexture.GetTexture(_path);

        UnityWebRequestAsyncOperation operation = request.SendWebRequest();

        operation.completed += (op) =>
        {

        };

        yield return operation;
        // The texture is read only when the request ended without a connection or protocol error.
        if (request.result != UnityWebRequest.Result.ConnectionError && request.result != UnityWebRequest.Result.ProtocolError)
        {
            DownloadHandlerTexture.GetContent(request);
        }
    }

    IEnumerator LoadModel()
    {
        string _path = string.Format("{0}/{1}/{2}.{3}", Application.dataPath, "Resources", "Txu_nan_01_he", "prefab");
        var request = UnityWebRequest.Get(_path);
        UnityWebRequestAsyncOperation operation = request.SendWebRequest();

        operation.completed += (op) =>
        {

        };
        yield return operation;
    }
}
