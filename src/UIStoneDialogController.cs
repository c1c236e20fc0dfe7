/*
 * Warns that stones are short or over the limit. Open takes the type as values[0], the message as
 * values[1] and an npc id as values[2]. The icon sprite name is built from the type number. The
 * portrait comes from that npc's stage config and uses the character's level for that npc, or
 * level 0 if the character lacks it.
 */
using UnityEngine;
using Model.DBF;
using Model.Net;

public class UIStoneDialogController : UIFrameWork.UIController
{

    public enum StonDialogType
    {
        Lack = 1,   //石头不足
        Max = 2,   //石头超上限
    }

    [SerializeField]
    UISprite _uiIcon;
    [SerializeField]
    UILabel _lbContent;
    [SerializeField]
    UISprite _uiNpc;

    #region instance
    private static UIStoneDialogController _instance = null;
    public static UIStoneDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIStoneDialogController>();
            }
            return _instance;
        }
    }
    #endregion

    public override void Open(params object[] values)
    {
        if (visible) return;
        base.Open();
        // With fewer than 3 values the dialog opens showing its previous contents and plays no
        // sound.
        if (values.Length < 3) return;

        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

        // values[0] must be a boxed int, because unboxing any other type throws. For example, Max
        // gives the icon "Infor58_2".
        StonDialogType type = (StonDialogType)(int)values[0];
        _uiIcon.spriteName = string.Format("Infor58_{0}", (int)type);
        _lbContent.text = (string)values[1];
        int npcId = (int)values[2];
        var npcCfg = DBFManager.snatchStageLib.Data(npcId) as SnatchStageLib;
        _uiNpc.spriteName = npcCfg.GetNpcHeadAct(Character.GetNpc(npcId) != null ? Character.GetNpc(npcId).lv : 0);
        // Setting the aspect ratio to free lets MakePixelPerfect set both width and height from
        // the sprite.
        _uiNpc.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        _uiNpc.MakePixelPerfect();
    }

    public override void Close()
    {
        if (visible == false) return;

        base.Close();
    }
}
