/*
 * Each frame, projects a point markOffsetY above the target to the screen, measures it from the
 * screen centre, clamps it to 90% of each half-size and scales it into local units.
 */
using UnityEngine;

public class UiMark_racing : UiMark
{
    protected override void Update()
    {
        var _screenPos = cam.WorldToScreenPoint(targetTr.position + Vector3.up*markOffsetY);
        float _x = Mathf.Clamp(_screenPos.x - halfScreenW, -halfScreenW*0.9f, halfScreenW*0.9f)*resolRatioInverseX;
        float _y = Mathf.Clamp(_screenPos.y - halfScreenH, -halfScreenH*0.9f, halfScreenH*0.9f)*resolRatioInverseY;
        tr.localPosition = new Vector3(_x, _y, 0);
    }
}
