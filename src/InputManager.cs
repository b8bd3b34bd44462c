using UnityEngine;

/// <summary>
/// Touch input, beside the keyboard's "Jump" and "ToggleDirection" buttons. A touch inside on-screen
/// button i sets buttonPressed[i]; a touch anywhere else sets jumpPressed.
/// </summary>
public class InputManager : MonoBehaviour
{
    // The buttons' areas in inches from the bottom left of the screen, turned into pixels with the
    // screen's DPI so they keep their size on every screen.
    public Rect[] buttonAreasInInches = { new Rect(0, 0, 0.75f, 0.75f) };

    [HideInInspector]
    public bool jumpPressed;
    [HideInInspector]
    public bool[] buttonPressed;

    void Awake()
    {
        buttonPressed = new bool[buttonAreasInInches.Length];
    }

    void Update()
    {
        float dpi = Util.GetDPI();
        jumpPressed = false;
        System.Array.Clear(buttonPressed, 0, buttonPressed.Length);
        foreach (Touch touch in Input.touches)
        {
            bool onButton = false;
            for (int i = 0; i < buttonAreasInInches.Length; i++)
            {
                Rect area = buttonAreasInInches[i];
                if (new Rect(area.x * dpi, area.y * dpi, area.width * dpi, area.height * dpi).Contains(touch.position))
                {
                    buttonPressed[i] = true;
                    onButton = true;
                }
            }
            if (!onButton)
            {
                jumpPressed = true;
            }
        }
    }
}
