/*
 * Shows a message under a title sprite. Open takes the sprite name as values[0] and the text as
 * values[1]. An optional callback name (values[2]), a target MonoBehaviour (values[3]) and an
 * extra value (values[4]) go to the DialogRoot that Awake caches.
 */
using Model.DBF;
using UnityEngine;

public class UISpriteTitleDialogController : UIFrameWork.UIController {

    [SerializeField]
    UISprite _uiTitle;
    [SerializeField]
    UILabel _lbContent;
    DialogRoot _dialog;

    #region instance
    private static UISpriteTitleDialogController _instance = null;
    public static UISpriteTitleDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UISpriteTitleDialogController>();
            }
            return _instance;
        }
    }
    #endregion

    public override void Open(params object[] values)
    {
        // A second Open while the dialog is visible is ignored, so the current content and
        // callback stay.
        if (visible) return;
        base.Open();

        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

        // If either value is null, the dialog stays open with the previous title, text and
        // callback info.
        if (values[0]==null || values[1] == null) return;
        // With 2 values the callback is reset. With 4 values it gets a name and a target. With 5
        // or more values the extra value is passed too.
        if (values.Length <= 2) _dialog.Reset();
        else if (values.Length < 5) _dialog.SetCallBackInfo(values[2].ToString(), values[3] as MonoBehaviour);
        else _dialog.SetCallBackInfo(values[2].ToString(), values[3] as MonoBehaviour, values[4]);

        _uiTitle.spriteName = values[0].ToString();
        _uiTitle.MakePixelPerfect();
        _lbContent.text = values[1].ToString();
    }

    public override void Close()
    {
        if (visible == false) return;

        base.Close();
    }

    void Awake()
    {
        _dialog = GetComponent<DialogRoot>();
    }
}
