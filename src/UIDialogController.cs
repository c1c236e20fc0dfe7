/*
 * The message box. Open takes (DialogType type, message [, callback name, callback target
 * [, extra]]), or the same values in one object[]. OK shows one button, OKCancel two. The chosen
 * option goes through DialogRoot to the named callback, with the extra value when one is given;
 * without a callback the box only closes. A new message replaces the one shown.
 */
using UnityEngine;
using UIFrameWork;

public class UIDialogController : UIController
{
    public enum DialogType
    {
        OK,
        OKCancel,
    }

    [SerializeField] UILabel _lbContent;
    [SerializeField] GameObject _goOK;
    [SerializeField] GameObject _goCancel;

    DialogRoot _dialog;
    DialogType _type = DialogType.OK;

    private static UIDialogController _instance = null;
    public static UIDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIDialogController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _dialog = GetComponent<DialogRoot>();
    }

    public override void Open(params object[] values)
    {
        base.Open();
        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

        _type = (DialogType)values[0];
        _lbContent.text = values[1] == null ? string.Empty : values[1].ToString();
        NGUITools.SetActiveSelf(_goOK, true);
        NGUITools.SetActiveSelf(_goCancel, _type == DialogType.OKCancel);

        if (values.Length >= 5) _dialog.SetCallBackInfo(values[2].ToString(), values[3] as MonoBehaviour, values[4]);
        else if (values.Length >= 4) _dialog.SetCallBackInfo(values[2].ToString(), values[3] as MonoBehaviour);
        else _dialog.Reset();

        Debug.Log("UIDialog: " + _lbContent.text);
    }

    public override void Close()
    {
        if (!visible) return;
        base.Close();
    }
}
