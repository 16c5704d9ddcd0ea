/*
 * Snaps this object's local position to leftPos for editing and back to oriPos for preview.
 */
using UnityEngine;

public class ModelPreview : MonoBehaviour
{
	public Vector2 oriPos;
	public Vector2 leftPos;

	public void EnterEdit()
	{
		transform.localPosition = leftPos;
	}

	public void EnterPreview()
	{
		transform.localPosition = oriPos;
	}
}
