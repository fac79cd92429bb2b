/*
 * Each frame, blends a colour property on this renderer's own material instance back and forth
 * between col0 and col1, one second per sweep.
 */
using UnityEngine;

public class MatEffect : MonoBehaviour {
  [SerializeField] string property;
  [SerializeField] Color col0,col1;
  int property_;
  float t;

  Material mat;

  void Start () {
    property_ = Shader.PropertyToID (property);
    mat = GetComponent<Renderer> ().material;
  }

  void Update () {
    t += Time.deltaTime;
    float alpha = Mathf.PingPong (t, 1);

    mat.SetColor (property_, Color.Lerp (col0, col1, alpha));
  }
}
