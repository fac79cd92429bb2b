/*
 * Builds simple outline shapes from Unity LineRenderers. JLineManager stores itself in a static
 * field on Awake, and JLine.MakeLr reads the shared line material from that field. Each shape
 * subclass calls MakeLr in its constructor and then writes vertex positions in the parent's local
 * space. Shapes must be created after the manager's Awake has run; before that, ins is null and
 * the material lookup throws.
 */
using UnityEngine;

public abstract class JLine
{
    public LineRenderer lr;
    public Transform tr;

    protected JLine() { }

    public void MakeLr(string _name,float _width, Color _color, Transform _root)
    {
        var go = new GameObject(_name);
        tr = go.transform;
        tr.parent = _root;
        tr.localPosition = Vector3.zero;
        tr.localScale = Vector3.one;

        lr = go.AddComponent<LineRenderer>();
        // Positions are local to the new child, so the shape moves and scales with _root.
        lr.useWorldSpace = false;
        lr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        lr.material = JLineManager.ins.mat_line;

        SetWidth(_width);
        SetColor(_color);

    }

    public void SetWidth(float _width)
    {
        lr.startWidth = _width;
        lr.endWidth = _width;
    }

    public void SetColor(Color _color)
    {
        lr.startColor = _color;
        lr.endColor = _color;
    }
}

public class JLine_circle : JLine
{

    float Theta;
    float ThetaScale;
    int Size;

    public JLine_circle(float _width, Color _color, Transform _root, int posCnt, float _radius)
    {
        base.MakeLr("circle",_width,_color, _root);

        Theta = 0f;
        ThetaScale = 1f / posCnt;
        // With posCnt 4, ThetaScale is 0.25 and Size is 5, giving 6 positions. Theta advances
        // before each point, so they sit at 90, 180, 270, 360, 450 and 540 degrees, and the loop
        // closes and then overlaps its start.
        Size = (int)((1f / ThetaScale) + 1f);
        lr.positionCount = Size + 1;


        for (int i = 0; i < Size + 1; i++)
        {
            Theta += (2.0f * Mathf.PI * ThetaScale);
            float x = _radius * Mathf.Cos(Theta);
            float y = _radius * Mathf.Sin(Theta);
            lr.SetPosition(i, new Vector3(x, y, 0));
        }
    }

    public void SetRadius(float _radius)
    {
        // Theta is not reset here, so the rewrite continues from the angle where the last pass
        // stopped. The points stay on the circle but start at a shifted angle.
        for (int i = 0; i < Size + 1; i++)
        {
            Theta += (2.0f * Mathf.PI * ThetaScale);
            float x = _radius * Mathf.Cos(Theta);
            float y = _radius * Mathf.Sin(Theta);
            lr.SetPosition(i, new Vector3(x, y, 0));
        }
    }


}

public class JLine_triangle : JLine
{

    public JLine_triangle(float _width, Color _color, Transform _root, float _length)
    {
        base.MakeLr("triangle",_width, _color, _root);

        lr.positionCount = 5;

        // x is cos 30° times _length and y is half of _length. The three corners therefore lie 120
        // degrees apart on a circle of radius _length, forming an equilateral triangle. Positions
        // 3 and 4 repeat the first two to close the outline.
        float x = _length * Mathf.Cos(Mathf.Deg2Rad * 30f);
        float y = _length * Mathf.Cos(Mathf.Deg2Rad * 60f);

        lr.SetPosition(0,new Vector3(0f,_length,0f));
        lr.SetPosition(1, new Vector3(x, -y, 0));
        lr.SetPosition(2, new Vector3(-x, -y, 0));

        lr.SetPosition(3, new Vector3(0, _length, 0));
        lr.SetPosition(4, new Vector3(x, -y, 0));


    }

}

public class JLineManager : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one shapes use.
    /// </summary>
    public static JLineManager ins;
    public Material mat_line;

    void Awake()
    {
        ins = this;
    }

}
