/*
 * Highlights and selects model parts under the mouse every frame, but only while no popup is open.
 * A raycast from modelCamera against the "3DModel" layer finds the hovered part. lastCover
 * remembers that part, so the edit menu's colour tween is stopped on the old part before it starts
 * on the new one. A press and release within 0.16 s over parts other than "PlaneBg" selects the
 * part under the release. "PlaneBg" is tracked as hovered but is never highlighted or selected.
 */
using DIYAvatar;
using UnityEngine;

public class RayCheck : MonoBehaviour
{
    public Camera modelCamera;
    public UIManager uiMain;
    Transform lastCover;
    float downTime=0;
    private void Update()
    {
        Ray ray = modelCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Common.Instance.PopPanelNumber == 0 
            && Physics.Raycast(ray, out hit, 500, 1 << LayerMask.NameToLayer("3DModel")))
        {
            // highLight
            if (hit.transform != lastCover)
            {
                if (lastCover != null)
                {
                    uiMain.editMenu.StopTweenCoverPartImageColor(lastCover.name);
                }
                lastCover = hit.transform;
                if (hit.transform.name != "PlaneBg")
                {
                    uiMain.editMenu.TweenCoverPartImageColor(lastCover.name);
                }
            }
            //select
            if (Input.GetButtonDown("Fire1") && hit.transform.name != "PlaneBg")
            {
                downTime = Time.realtimeSinceStartup;
            }
            if (Input.GetButtonUp("Fire1") && hit.transform.name != "PlaneBg")
            {
                // Example: a press at 10.00 s and a release at 10.10 s give 0.10 < 0.16 and select
                // the part, while a release at 10.30 s counts as a hold and selects nothing.
                if (Time.realtimeSinceStartup - downTime < 0.16f)
                {
                    uiMain.editMenu.SelectPartX(hit.transform.name);
                }
                downTime = 0;
            }
        }
        else if (lastCover != null)
        {
            // Off every model, or a popup opened: the highlight stops.
            uiMain.editMenu.StopTweenCoverPartImageColor(lastCover.name);
            lastCover = null;
        }
    }
}
