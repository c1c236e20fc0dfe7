/*
 * Renders one leaderboard reward tier. UpdateUI builds the rank caption from the tier's Range. It
 * then walks the Reward array, routing each entry by ItemID to the gold, HP or coin label and
 * hiding any of those whose value is 0.
 */
using UnityEngine;
using Model.DBF;

public class LeaderBoardRewardSlot : MonoBehaviour
{
    private ScoreBordRewardLib _data;

    [SerializeField]
    private UILabel _lbRank;

    [SerializeField]
    private UILabel _lbGoldVal;

    [SerializeField]
    private UILabel _lbHpVal;

    [SerializeField]
    private UILabel _lbCoinVal;

    [SerializeField]
    private GameObject _Gold;

    [SerializeField]
    private GameObject _Hp;

    [SerializeField]
    private GameObject _Coin;

    public void SetData(ScoreBordRewardLib data)
    {
        _data = data;
        UpdateUI();
    }

    private void UpdateUI()
    {
        string _rankStr = string.Empty;
        // A Max of 0 uses the fixed string 615; a Max up to 50 is formatted into 616; otherwise
        // 617 gets 101 minus Min, e.g. a Min of 61 gives 40.
        if (_data.Range.Max == 0) {
            _rankStr = StrUtil.instance.Get (615);
        } else if (_data.Range.Max <= 50) {
            _rankStr = string.Format (StrUtil.instance.Get (616), _data.Range.Max);
        } else {
            _rankStr = string.Format (StrUtil.instance.Get (617), 101 - _data.Range.Min);
        }
        _lbRank.text = _rankStr;

        // Reward IDs outside the three cases are skipped, and an icon with no matching entry keeps
        // its previous state.
        for (int i = 0; i < _data.Reward.Length; i++) {
            switch (_data.Reward [i].ItemID) {
            case GameBase.ITEM_GOLD:
                _lbGoldVal.text = _data.Reward [i].Value.ToString ();
                NGUITools.SetActiveSelf (_Gold, _data.Reward [i].Value != 0);
                break;
            case GameBase.ITEM_STAMINA:
                _lbHpVal.text = _data.Reward [i].Value.ToString ();
                NGUITools.SetActiveSelf (_Hp, _data.Reward [i].Value != 0);
                break;
            case GameBase.ITEM_COIN:
                _lbCoinVal.text = _data.Reward [i].Value.ToString ();
                NGUITools.SetActiveSelf (_Coin, _data.Reward [i].Value != 0);
                break;
            }
        }
    }
}
