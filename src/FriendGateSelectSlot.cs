/*
 * Fills one stage entry of a friend-battle stage picker from a ChallengeStageLib row: SetData
 * stores the row and redraws, and UpdateUI (callable again to refresh) sets name, entry cost, the
 * time limit from the linked difficulty row, icon, lock state and star count.
 */
using Model.DBF;
using UnityEngine;

public class FriendGateSelectSlot : MonoBehaviour {
    private ChallengeStageLib _data;
    [SerializeField]
    private UILabel _lbGateName;
    [SerializeField]
    private UILabel _lbTime;
    [SerializeField]
    private UILabel _lbCost;
    [SerializeField]
	private UIGrid _starGrid;
    [SerializeField]
    private UISprite _uiSchool;
    [SerializeField]
    private GameObject _goLocker;

    public void SetData(ChallengeStageLib data) {
        _data = data;
        UpdateUI();
    }

    public void UpdateUI() {
        if (_data == null) return;
        _lbGateName.text = Character.ins.GetSchoolName(_data.GUID - 1);
        _lbCost.text = _data.RequireItem.Value.ToString();
        DiffcultLib diffData = DBFManager.diffcultLib.Data(_data.Degree) as DiffcultLib;
        if (diffData != null)
        {
            _lbTime.text = diffData.TimeLimit.ToString();
        }

        _uiSchool.spriteName = _data.Act;

        // A stage is locked while its GUID is above the player's school level; for example,
        // schoolLv 3 and GUID 4 give half alpha and show the locker.
        _uiSchool.alpha = (_data.GUID > Character.ins.schoolLv) ? 0.5f : 1;
        NGUITools.SetActiveSelf(_goLocker, (_data.GUID > Character.ins.schoolLv));

        UpdateStar();
    }
    private void UpdateStar() {
        if (_starGrid == null || _data==null) return;

        var childList = _starGrid.GetChildList();
        int star = _data.Star;

        for (int i = 0; i < childList.Count; i++) {
            NGUITools.SetActiveSelf(childList[i].gameObject, i < star);
        }
    }
}
