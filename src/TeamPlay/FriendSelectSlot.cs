/*
 * Shows a friend, or the local player, as a candidate for a team room and passes the choice on to
 * Room. SetData ignores any ID that is neither FB.UserId nor a key of Character.ins.friendList.
 * UpdateUI then either builds the record from the player's own Character fields or takes it from
 * friendList. It keeps the record's lv in _friendRank, so OnClick can refuse anyone below
 * config.ExpeditionCondition with a dialog before calling _room.OnSelectFriend.
 */
using UnityEngine;

namespace TeamPlay
{
    public class FriendSelectSlot : MonoBehaviour
    {
        /// <summary>
        /// Set by SetData and handed to Room.OnSelectFriend together with the stored player name.
        /// </summary>
        public string fbID;
        private int _friendRank;
        [SerializeField]
        Room _room;
        [SerializeField]
        UILabel _lbName;
        [SerializeField]
        UILabel _lbSchool;
        [SerializeField]
        UILabel _lbLv;
        [SerializeField]
        UILabel _lbStageTotal;//闖關總次數
        [SerializeField]
        UILabel _lbWin;//勝利數
        [SerializeField]
        UILabel _lbWinProbability;//勝率
        [SerializeField]
        UILabel _lbStageCount;//闖關次數
        [SerializeField]
        UISprite _uiNpc;
        [SerializeField]
        UILabel _lbScore;
        [SerializeField]
        GameObject _uiInTeam;
        private string _playerName = string.Empty;

        public void SetData(string _fbID,string playerName)
        {
            if (_fbID != FB.UserId && !Character.ins.friendList.ContainsKey(_fbID))
            {
               return;
            }
            _playerName = playerName;
            fbID = _fbID;
            UpdateUI();
        }

        private void UpdateUI()
        {
            Character.FriendData data = null;
            // The local player has no friendList entry, so a FriendData is assembled from
            // Character.ins. charLv falls back to 1 when the character's NPC is not owned.
            if (fbID == FB.UserId)
            {
                data = new Character.FriendData();
                data.lv = Character.ins.lv;
                data.schoolID = Character.ins.schoolID;
                data.schoolLv = Character.ins.schoolLv;
                data.totalRound = Character.ins.totalRound;
                data.winRound = Character.ins.winRound;
                data.charID = Character.ins.charID;
                data.charLv = Character.GetNpc(Character.ins.charID) != null ? Character.GetNpc(Character.ins.charID).lv : 1;
                data.score = Character.ins.schoolScore;
            }
            else
            {
                if (!Character.ins.friendList.TryGetValue(fbID, out data))
                {
                    return;
                }
            }
            // A teamPos of -1 means not yet in a team: the label is opaque, the button is enabled
            // and the in-team marker is hidden. Any other value gives half alpha, a disabled
            // button and a shown marker.
            _lbName.alpha = data != null && data.teamPos == -1 ? 1 : 0.5f;
            GetComponent<UIButton>().isEnabled = data != null && data.teamPos == -1;

            NGUITools.SetActiveSelf(_uiInTeam, data != null && data.teamPos != -1);

            Model.DBF.SchoolLib schoolInfo = DBFManager.schoolLib.Data(data.schoolID) as Model.DBF.SchoolLib;
            _lbSchool.text = schoolInfo != null ? schoolInfo.Name : string.Empty;
            _lbLv.text = data.lv.ToString();
            _lbStageTotal.text = data.totalRound.ToString();
            _lbWin.text = data.winRound.ToString();
            // Percentage with one decimal. For example, 3 wins in 8 rounds gives "37.5%", and zero
            // rounds gives "0.0%" without dividing.
            float winProbability = data.totalRound != 0 ? ((float)data.winRound / (float)data.totalRound * 100f) : 0.0f;
            _lbWinProbability.text = winProbability.ToString("0.0")+"%";
            _lbStageCount.text = data.schoolLv.ToString();
            _lbScore.text = data.score.ToString();
            Model.DBF.SnatchStageLib charInfo = DBFManager.snatchStageLib.Data(data.charID) as Model.DBF.SnatchStageLib;
            _uiNpc.spriteName = charInfo.GetNpcHeadAct(data.charLv);
            _uiNpc.MakePixelPerfect();
            // Applied after MakePixelPerfect, so the 0.65 shrink acts on the pixel-perfect size.
            _uiNpc.transform.localScale = new Vector3(0.65f,0.65f);
            _friendRank = data.lv;
        }

        private void OnClick()
        {
            Model.DBF.ConfigLib config = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
            // _friendRank holds the lv captured by the last UpdateUI.
            if (_friendRank < config.ExpeditionCondition)
            {
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(1731) });
                return;
            }
            _room.OnSelectFriend(fbID, _playerName);
        }
    }
}
