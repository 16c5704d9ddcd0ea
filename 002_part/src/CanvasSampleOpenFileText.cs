/*
 * Lets a button open a native single-file dialog filtered to txt files, then writes the chosen
 * file's text into the Text component once WWW has loaded it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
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
        var path = SFB.StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (path.Length > 0)
        {
            // The local path becomes an absolute file URI so WWW can read it from disk.
            StartCoroutine(OutputRoutine(new System.Uri(path[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.text = loader.text;
    }
}
