/*
 * Spins two models about their vertical axis while the pointer is dragged, and reports which way
 * the drag last moved. At drag start it takes the first child of modelHe and of modelColloder and
 * records their Euler angles. Each drag event adds the horizontal distance, as degrees, to those
 * starting angles. Update compares moveLength from frame to frame to set MoveDirection, and drops
 * it to zero once it has stayed unchanged for waitTime seconds.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;

public class Drag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Transform modelHe;
    public Transform modelColloder;

    private Vector3 beginDrag;
    private float moveLength;
    private float lastMoveLength;
    private List<Transform> childs;
    private List<Vector3> oriDegrees;
    private Vector2 moveDirection = Vector2.zero;
    public Vector2 MoveDirection { get { return moveDirection; } }

    private float timeSpan;
    public float waitTime = 1.5f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        beginDrag = eventData.position;
        childs = new List<Transform>
        {
            modelHe.GetChild(0).transform,
            modelColloder.GetChild(0).transform
        };
        oriDegrees = childs.ToList().Select((t, v) => t.localRotation.eulerAngles).ToList();
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // For example, a drag from x = 500 to x = 400 gives 100, so both children turn 100 degrees
        // about Y from where they started. Dragging right gives negative values.
        moveLength = Mathf.Abs(beginDrag.x) - Mathf.Abs(eventData.position.x);

        for (int i = 0; i < childs.Count; i++)
        {
            childs[i].localRotation = Quaternion.Euler(Vector3.up * moveLength + oriDegrees[i]);
        }
    }

    private void Update()
    {
        if (lastMoveLength != moveLength)
        {
            timeSpan = 0;
            if (moveLength > lastMoveLength)
            {
                moveDirection = Vector2.left;
            }
            else if (moveLength < lastMoveLength)
            {
                moveDirection = Vector2.right;
            }
            else
            {
                moveDirection = Vector2.zero;
            }
            lastMoveLength = moveLength;
        }
        else
        {
            timeSpan += Time.deltaTime;
            if (timeSpan >= waitTime)
            {
                moveDirection = Vector2.zero;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }
}
