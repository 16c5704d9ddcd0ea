using UnityEngine;

/// <summary>
/// Empty behaviour with no fields; it does nothing at runtime.
/// </summary>
public class MenuSexItem : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
