/*
 * Edits the move and look sensitivity kept in User.ins.s.preferences. Start and Show fill missing
 * entries with the defaults 0.5 and 0.6 and load them into the sliders. Start also pushes them to
 * each input scheme UiControl has. Confirm pushes the slider values to those schemes, writes them
 * back and saves through SaveAllAndSync. Cancel only hides, and the next Show reloads the stored
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiOption : MonoBehaviour {
    [SerializeField]
    private GameObject root;
    [SerializeField]
    private Slider slider_moveSensitivity;
    [SerializeField]
    private Slider slider_lookSensitivity;

    private void Start()
    {
        // A null preferences map is created here so the key checks below can run.
        if (User.ins.s.preferences == null)
        {
            User.ins.s.preferences = new System.Collections.Generic.Dictionary<Preference.Type, float>();
        }

        if (!User.ins.s.preferences.ContainsKey(Preference.Type.MoveSense))
        {
            User.ins.s.preferences.Add(Preference.Type.MoveSense, 0.5f);
        }
        if (!User.ins.s.preferences.ContainsKey(Preference.Type.LookSense))
        {
            User.ins.s.preferences.Add(Preference.Type.LookSense, 0.6f);
        }

        // A Slider clamps an assigned value to its own min and max range.
        slider_moveSensitivity.value = User.ins.s.preferences[Preference.Type.MoveSense];
        slider_lookSensitivity.value = User.ins.s.preferences[Preference.Type.LookSense];

        // Applies the saved values at startup so input uses them before the panel is first opened;
        // any scheme that is null is skipped.
        if (UiControl.ins.touch != null)
        {
            UiControl.ins.touch.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.touch.lookSensitivity = slider_lookSensitivity.value;
        }

        if (UiControl.ins.sensor!= null)
        {
            UiControl.ins.sensor.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.sensor.lookSensitivity = slider_lookSensitivity.value;
        }

        if (UiControl.ins.keyboardAndMouse != null)
        {
            UiControl.ins.keyboardAndMouse.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.keyboardAndMouse.lookSensitivity = slider_lookSensitivity.value;
        }

        // The panel starts hidden once the values are applied.
        Hide();
    }

    public void Show()
    {
        if (User.ins.s.preferences == null)
        {
            User.ins.s.preferences = new System.Collections.Generic.Dictionary<Preference.Type, float>();
        }

        if (!User.ins.s.preferences.ContainsKey(Preference.Type.MoveSense))
        {
            User.ins.s.preferences.Add(Preference.Type.MoveSense, 0.5f);
        }
        if (!User.ins.s.preferences.ContainsKey(Preference.Type.LookSense))
        {
            User.ins.s.preferences.Add(Preference.Type.LookSense, 0.6f);
        }

        // Reloading here drops any slider moves that were not confirmed the last time the panel
        // was open.
        slider_moveSensitivity.value = User.ins.s.preferences[Preference.Type.MoveSense];
        slider_lookSensitivity.value = User.ins.s.preferences[Preference.Type.LookSense];

        root.SetActive(true);
    }

    public void Hide()
    {
        root.SetActive(false);
    }

    public void OnClick_confirm()
    {
        if (UiControl.ins.touch != null)
        {
            UiControl.ins.touch.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.touch.lookSensitivity = slider_lookSensitivity.value;
        }

        if (UiControl.ins.sensor != null)
        {
            UiControl.ins.sensor.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.sensor.lookSensitivity = slider_lookSensitivity.value;
        }

        if (UiControl.ins.keyboardAndMouse != null)
        {
            UiControl.ins.keyboardAndMouse.moveSensitivity = slider_moveSensitivity.value;
            UiControl.ins.keyboardAndMouse.lookSensitivity = slider_lookSensitivity.value;
        }

        // The values are written before SaveAllAndSync so the save includes them.
        User.ins.s.preferences[Preference.Type.MoveSense] = slider_moveSensitivity.value;
        User.ins.s.preferences[Preference.Type.LookSense] = slider_lookSensitivity.value;

        User.ins.SaveAllAndSync();

        Hide();
    }

    /// <summary>
    /// Closes the panel without changing preferences or input schemes.
    /// </summary>
    public void OnClick_cancle()
    {
        Hide();
    }
}
