/*
 * Shows the average frames per second in this object's Text, refreshed every updateInterval
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiFramePerSecond : MonoBehaviour
{
    public float updateInterval = 0.5f;
    private float accum;

    private int frames;

    private float timeleft;

    public string fps;

    private Text lb_fps;

    void Start()
    {
        lb_fps = GetComponent<Text>();
        timeleft = updateInterval;
    }

    void Update()
    {
        this.timeleft -= Time.deltaTime;
        // Sums per-frame rates scaled by timeScale; for example, 30 frames at 60 fps over 0.5 s
        // give 1800/30, shown as 60.00.
        this.accum += Time.timeScale / Time.deltaTime;
        this.frames++;

        if (this.timeleft <= 0.0)
        {
            this.fps = string.Empty + (this.accum / this.frames).ToString("f2");
            lb_fps.text = fps;
            this.timeleft = this.updateInterval;
            this.accum = 0f;
            this.frames = 0;
        }
    }
}
