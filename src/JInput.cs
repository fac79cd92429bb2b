/*
 * Turns raw device input into per-frame move and look vectors plus a sprint flag for the UI
 * control layer. Init must run before UpdateInput, which a caller runs each frame with the frame
 * time. The touch variant splits touches by screen half: a relative joystick on the left and swipe
 * look on the right, smoothed by a moving average. The keyboard and mouse variant eases axis
 * values and also triggers sprint, jump, reload and evade through UiControl.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public abstract class JInput
{
    [HideInInspector]
    public Vector2 move;

    [HideInInspector]
    public Vector2 look;

    [HideInInspector]
    public bool isMoveInputOn;

    [HideInInspector]
    public bool isLookInputOn;

    [HideInInspector]
    public bool isOnSprint;

    public bool isMoveEnable = true;

    /// <summary>
    /// Cleared by Controllable while a held object is being rotated. Of the two variants, only the
    /// keyboard one reads it.
    /// </summary>
    public bool isLookEnable = true;

    [HideInInspector]
    protected UiControl uiCtrl;

    /// <summary>
    /// Both sensitivities are used only by the touch variant, since the keyboard variant uses
    /// lookSpeed instead.
    /// </summary>
    public float moveSensitivity = 0.5f;

    public float lookSensitivity = 0.5f;

    public virtual void Init(UiControl _uiCtrl)
    {
        uiCtrl = _uiCtrl;
    }

    public virtual void UpdateInput(float deltaT) { }
}

public class JInputDualTouch : JInput
{
    [SerializeField]
    private bool isDigitalInputR;

    [SerializeField]
    private bool useVirtualJoysitic;

    [SerializeField]
    private bool isSprintByJoystic;

    [SerializeField]
    private bool isAimByDoubleTap;


    /// <summary>
    /// Together with the screen ratios, this maps pixel positions to a 1280×720 reference layout
    /// for placing the joystick.
    /// </summary>
    private Vector2 halfScreenRes;

    private Vector2 touchLclickPos;

    private Vector2 rawLook;
    private Vector2 refLookVel;

    private bool isUiClicked;

    private float screenRatioX;
    private float screenRatioY;

    /// <summary>
    /// Used to detect a double tap on the right half.
    /// </summary>
    private float lastTouchRBeganTime;

    /// <summary>
    /// Recent raw look samples, averaged to produce look.
    /// </summary>
    private List<Vector2> looks;
    private Vector2 lastLook;

    private Vector2 lastTouchPosR;

    /// <summary>
    /// The screen size is read only once, here.
    /// </summary>
    public override void Init(UiControl _uiCtrl)
    {
        base.Init(_uiCtrl);

        halfScreenRes = new Vector2(Screen.width, Screen.height) * 0.5f;

        screenRatioX = 1280f / Screen.width;
        screenRatioY = 720f / Screen.height;

        looks = new List<Vector2>();
    }

    public override void UpdateInput(float _delT)
    {
        // When several touches land on the same half, the last one in the touch list wins.
        Touch lTouch = new Touch();
        Touch rTouch = new Touch();
        
        bool isLtouched = false;
        bool isRTouched = false;

        for (int i = 0; i < Input.touchCount; i++)
        {
            if(Input.touches[i].position.x < Screen.width * 0.5f)
            {
                lTouch = Input.touches[i];
                isLtouched = true;
            }
            else
            {
                rTouch = Input.touches[i];
                isRTouched = true;
            }
        }

        //move
        if (isLtouched)
        {
            isMoveInputOn = true;

            // The first contact sets the stick's origin. On a 1920×1080 screen, a touch at
            // (480,270) is (-480,-270) from the centre and is scaled to (-320,-180) for the outer
            // ring.
            if (lTouch.phase == TouchPhase.Began)
            {
                touchLclickPos = lTouch.position;
                
                if (useVirtualJoysitic)
                {
                    Vector2 _joysticPos = (lTouch.position - halfScreenRes);
                    uiCtrl.r.tr_JoysticOuter.localPosition = new Vector3(_joysticPos.x * screenRatioX, _joysticPos.y * screenRatioY, 0);
                }
            }
            else if (lTouch.phase == TouchPhase.Stationary || lTouch.phase == TouchPhase.Moved)
            {
                // Move is the drag offset in pixels × 0.045 × sensitivity. With sensitivity 0.5, a
                // 100 px drag to the right gives x = 2.25, which is later clamped to length 1.
                Vector2 _move = (lTouch.position - touchLclickPos) * 0.045f * moveSensitivity;
                if (isDigitalInputR)
                {
                    // In digital mode, a horizontal component under 0.1 zeroes the whole vector.
                    if (Mathf.Abs(_move.x) < 0.1f)
                    {
                        move = Vector2.zero;
                    }
                    else
                    {
                        move = _move;
                    }
                }
                else
                {
                    move = _move;
                }

                if (useVirtualJoysitic)
                {
                    Vector2 _joysticPos = (lTouch.position - halfScreenRes);
                    uiCtrl.r.tr_JoysticInner.localPosition = new Vector3(_joysticPos.x * screenRatioX, _joysticPos.y * screenRatioY, 0);
                }

                if (isSprintByJoystic)
                {
                    // Hysteresis keeps sprint steady: above 1.6 it turns on, at or below 1.4 it
                    // turns off, and between the two it is unchanged. At sensitivity 0.5, 1.6
                    // means about 71 px of upward drag.
                    if (_move.y > 1.6f)
                    {
                        if (!uiCtrl.isOnSprint)
                        {
                            uiCtrl.Toggle_sprint(true);
                        }
                        isOnSprint = true;
                    }
                    else if (_move.y <= 1.4f)
                    {
                        if (uiCtrl.isOnSprint)
                        {
                            uiCtrl.Toggle_sprint(false);
                        }
                        isOnSprint = false;
                    }
                }
            }
        }
        else
        {
            // Lifting the finger clears move and snaps the inner knob back onto the outer ring.
            isMoveInputOn = false;
            move = Vector2.zero;

            if (useVirtualJoysitic)
            {
                uiCtrl.r.tr_JoysticInner.localPosition = UiControl.ins.r.tr_JoysticOuter.localPosition;
            }

            if (isSprintByJoystic)
            {
                isOnSprint = false;
                if (uiCtrl.isOnSprint)
                {
                    uiCtrl.Toggle_sprint(false);
                }
            }
        }

        move = Vector2.ClampMagnitude(move, 1f);



        //look
        if (isRTouched)
        {
            switch (rTouch.phase)
            {
                case TouchPhase.Began:
                    isUiClicked = false;
                    lastTouchPosR = rTouch.position;

                    if(isAimByDoubleTap)
                    {
                        // Two begins within 0.35 s on the right half switch btn0_2 on.
                        if(Time.time - lastTouchRBeganTime < 0.35f)
                        {
                            UiControl.ins.Toggle_btn0_2(true);
                        }
                        lastTouchRBeganTime = Time.time;
                    }

                    break;
                case TouchPhase.Moved:
                    if (isUiClicked)
                    {
                        rawLook = Vector2.zero;
                    }
                    else
                    {
                        // Look eases toward the swipe delta × 0.3 × sensitivity with a factor of
                        // 20 × frame time. At 60 fps that covers a third of the gap. At 0.05 s or
                        // more per frame, Lerp's clamping makes it jump the whole way.
                        rawLook = Vector2.Lerp(look, (rTouch.position - lastTouchPosR) * 0.3f * lookSensitivity, _delT * 20f);
                        lastTouchPosR = rTouch.position;
                    }
                    break;
                case TouchPhase.Stationary:
                    if(isUiClicked)
                    {
                        rawLook = Vector2.zero;
                    }
                    else
                    {
                        // A finger held still lets look decay toward zero.
                        rawLook = Vector2.Lerp(look, Vector2.zero, _delT * 20f);
                        lastTouchPosR = rTouch.position;
                    }
                    break;
            }
        }
        else
        {
            isUiClicked = false;
            rawLook = Vector2.zero;
        }

        // The window shrinks as field of view grows. t = fov × 0.15 is clamped by Lerp, so any fov
        // above about 6.7 gives 5 samples. A fov of 4 gives 40 − 0.6 × 35 = 19.
        int smoothIdx = Mathf.RoundToInt(Mathf.Lerp(40, 5, uiCtrl.curCam.cam.fieldOfView * 0.15f));
        looks.Add(rawLook);
        // Two samples are removed per frame while over the limit, so a larger window shrinks by
        // one each frame. Once it reaches the limit, its size alternates between the limit and one
        // less.
        if (looks.Count > smoothIdx)
        {
            looks.RemoveAt(0);
            looks.RemoveAt(0);
        }

        Vector2 sum = Vector2.zero;
        for (int i = 0; i < looks.Count; i++)
        {
            sum += looks[i];
        }
        // The sample was added just above, so the count is never zero here.
        look = sum / looks.Count;
    }
}

public class JInputKeyboardAndMouse : JInput
{
    [SerializeField]
    private float lookSpeed = 2.0f;

    private bool isMouseClickedRightArea;

    /// <summary>
    /// Move eases toward the clamped horizontal and vertical axes at 30 × frame time.
    /// </summary>
    public override void UpdateInput(float deltaT)
    {
        //keyboard input
        move = Vector2.Lerp(move, Vector2.ClampMagnitude(new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")),1), deltaT * 30f);
        // Small residual movement below 0.1 does not count as input.
        isMoveInputOn = move.magnitude > 0.1f ? true : false;


        //mouse input
        if(isLookEnable)
        {
            // Look only follows drags that started on the right half of the screen. The flag is
            // cleared once the button is up.
            if (Input.GetMouseButtonDown(0))
            {
                if (Input.mousePosition.x >= Screen.width * 0.5f)
                {
                    isMouseClickedRightArea = true;
                }
            }


            if (Input.GetMouseButton(0) && isMouseClickedRightArea)
            {
                isLookInputOn = true;
                look = Vector2.Lerp(look, new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * lookSpeed, deltaT * 10f);
            }
            else
            {
                isLookInputOn = false;
                isMouseClickedRightArea = false;
                look = Vector2.Lerp(look, Vector2.zero, deltaT * 10f);
            }
        }
        else
        {
            look = Vector2.zero;
        }


        // Shift press and release update the local flag and the UI sprint toggle together.
        if(Input.GetKeyDown(KeyCode.LeftShift))
        {
            isOnSprint = true;
            uiCtrl.Toggle_sprint(true);
        }
        if(Input.GetKeyUp(KeyCode.LeftShift))
        {
            isOnSprint = false;
            uiCtrl.Toggle_sprint(false);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            uiCtrl.Jump();
        }
        if(Input.GetKeyDown(KeyCode.R))
        {
            uiCtrl.Reload();
        }
        if(Input.GetKeyDown(KeyCode.E))
        {
            uiCtrl.Evade();
        }
    }
}
