/*
 * Makes the Button, or failing that the Toggle, on the same object non-interactable for duration
 * milliseconds, then interactable again.
 */
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

public class EnableButtonAfter : MonoBehaviour
{
    public int duration = 1000;
    private Selectable button;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button == null)
        {
            button = GetComponent<Toggle>();
        }
    }

    public async void EnableBtnAfter()
    {
        if (button != null)
        {
            button.interactable = false;
        }

        await Task.Delay(duration);

        // The Unity bool check skips re-enabling if the component was destroyed during the wait.
        if (button)
        {
            button.interactable = true;
        }
    }
}
