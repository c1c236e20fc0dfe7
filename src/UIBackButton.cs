/*
 * A screen's back button (Escape through its UIKeyBinding): a click closes the screen it sits in.
 */
using UnityEngine;
using UIFrameWork;

[RequireComponent(typeof(UIKeyBinding))]
public class UIBackButton : MonoBehaviour
{
    void OnClick()
    {
        UIController ui = GetComponentInParent<UIController>();
        if (ui != null)
        {
            ui.CloseTween();
        }
    }
}
