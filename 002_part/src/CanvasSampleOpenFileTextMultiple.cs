/*
 * Lets a button open an unfiltered multi-select file dialog and turn each chosen path into a file
 * URI. A coroutine then loads the files one after another with WWW and sets the Text once, to
 * their joined contents.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    public void OnPointerDown(PointerEventData eventData)
    {

    }

	// Use this for initialization
	void Start ()
    {
        var fileButton = GetComponent<Button>();
        fileButton.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var uriPaths = new System.Collections.Generic.List<string>(paths.Length);
            for (int i = 0; i < paths.Length; ++i)
                uriPaths.Add(new System.Uri(paths[i]).AbsoluteUri);
            StartCoroutine(OutputRoutine(uriPaths.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr)
    {
        var outputText = "";
        // Files load strictly in order, one request at a time, and are joined with no separator,
        // so the Text changes only after the last file has arrived.
        for (int i = 0; i < urlArr.Length; ++i)
        {
            var url = urlArr[i];
            var loader = new WWW(url);
            yield return loader;
            outputText += loader.text;
        }
        output.text = outputText;
    }
}
