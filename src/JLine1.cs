/*
 * Draws outlines by writing the points of a LineRenderer: a 270-radius circle in the XY plane at
 * Start, and a rectangle or triangle when asked.
 */
using UnityEngine;

public class JLine1 : MonoBehaviour
{
    public LineRenderer lr;
    float Theta, ThetaScale;
    float radius;
    int Size;

    private void Start()
    {
        this.MakeCircle(10);
    }
    void MakeCircle(int posCnt)
    {
        Theta = 0f;
        ThetaScale = 1f / 24f;
        // ThetaScale of 1/24 gives Size 25, so 26 points are written 15° apart. Theta is advanced
        // before each point, so they run from 15° to 390°, and the last two segments pass again
        // over the start of the ring.
        Size = (int)(1f / ThetaScale + 1f);
        radius = 270.0f;
        lr.SetPositions(new Vector3[Size + 1]);
        for (int i = 0; i < (Size + 1); i++)
        {
            Theta += (2.0f * Mathf.PI * ThetaScale);
            float x = radius * Mathf.Cos(Theta);
            float y = radius * Mathf.Sin(Theta);
            lr.SetPosition(i, new Vector3(x, y, 0.0f));
        }
    }

    /// <summary>
    /// Rewrites the same 26 points at the new radius. Theta carries on from its last value, so
    /// after MakeCircle (390°) the first point lands at 405°, which is 45°.
    /// </summary>
    private void SetRadius(float _radius)
    {
        radius = _radius;
        for (int i = 0; i < (Size + 1); i++)
        {
            Theta += (2.0f * Mathf.PI * ThetaScale);
            float x = radius * Mathf.Cos(Theta);
            float y = radius * Mathf.Sin(Theta);
            lr.SetPosition(i, new Vector3(x, y, 0.0f));
        }
    }

    /// <summary>
    /// Five points make a closed outline: min, (min.x, max.y, min.z), max, (max.x, min.y, max.z),
    /// min. The corner z values come from min and max as written.
    /// </summary>
    public void MakeRect(Vector3 min, Vector3 max)
    {
        lr.SetPositions(new Vector3[5]);
        lr.SetPosition(0, min);
        lr.SetPosition(1, new Vector3(min.x, max.y, min.z));
        lr.SetPosition(2, max);
        lr.SetPosition(3, new Vector3(max.x, min.y, max.z));
        lr.SetPosition(4, min);
    }

    /// <summary>
    /// Uses the same point order as MakeRect, but every point uses min.z, so the rectangle lies
    /// flat in the plane z = min.z.
    /// </summary>
    public void UpdateRect(Vector3 min, Vector3 max)
    {
        lr.SetPosition(0, new Vector3(min.x, min.y, min.z));
        lr.SetPosition(1, new Vector3(min.x, max.y, min.z));
        lr.SetPosition(2, new Vector3(max.x, max.y, min.z));
        lr.SetPosition(3, new Vector3(max.x, min.y, min.z));
        lr.SetPosition(4, new Vector3(min.x, min.y, min.z));
    }

    /// <summary>
    /// Reparents the line to _root (null moves it to the scene root) and centres it there. It then
    /// draws an equilateral triangle with circumradius _length.
    /// </summary>
    public void MakeTris(float _length, Transform _root = null)
    {
        this.lr.transform.parent = _root;
        this.lr.transform.localPosition = Vector3.zero;

        lr.SetPositions(new Vector3[5]);

        // x = L·cos30° ≈ 0.866L and y = L·cos60° = 0.5L, so the corners are (0, L) and (±0.866L,
        // −0.5L). The fifth point repeats the second.
        float x = _length * Mathf.Cos(Mathf.PI / 6.0f);
        float y = _length * Mathf.Cos(Mathf.PI / 3.0f);

        lr.SetPosition(0, new Vector3(0.0f, _length, 0.0f));
        lr.SetPosition(1, new Vector3(x, -y, 0.0f));
        lr.SetPosition(2, new Vector3(-x, -y, 0.0f));
        lr.SetPosition(3, new Vector3(0.0f, _length, 0.0f));
        lr.SetPosition(4, new Vector3(x, -y, 0.0f));
    }
}
