/*
 * Shows the confirm dialog for picking a companion, filling in the name and head sprite from
 * snatchStageLib, then hands the callback to DialogRoot.
 */
using UnityEngine;
using UIFrameWork ;
using Model.DBF;

public class UIChangeNpcDialogController : UIController
{
    [SerializeField]
    UILabel _lbNpcName;

    [SerializeField]
    UISprite _uiNpc;
    DialogRoot _dialog;

    private static UIChangeNpcDialogController _instance = null;
    public static UIChangeNpcDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIChangeNpcDialogController>();
            }
            return _instance;
        }
    }
    public override void Open(params object[] values)
    {
        base.Open();
        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal, true);

        // values must hold the NPC ID, the callback method name, the receiver and one callback
        // argument, in that order.
        var npcID = (int)values[0];
        var npc = Character.GetNpc(npcID);

        var snatchData = DBFManager.snatchStageLib.Data(npcID) as SnatchStageLib;
        if(snatchData == null)
        {
            Close();
            return;
        }
        _lbNpcName.text = snatchData.NAME;
        // An NPC the player does not have yet shows its level-0 head; an owned one shows the head
        // for its lv.
        _uiNpc.spriteName = (npc == null) ? snatchData.GetNpcHeadAct(0) : snatchData.GetNpcHeadAct(npc.lv);
        _uiNpc.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        // With the aspect ratio set free, MakePixelPerfect resizes the sprite to its native size.
        _uiNpc.MakePixelPerfect();



        _dialog.SetCallBackInfo(values[1].ToString(), values[2] as MonoBehaviour, new object[] { values[3] });
    }

    public override void Close()
    {
        base.Close();
    }

    void Awake()
    {
        _dialog = GetComponent<DialogRoot>();
    }

}
