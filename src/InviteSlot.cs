/*
 * One selectable friend in the invite list. Its toggle adds or removes the friend's ID and name in
 * UIFriendController's inviteIDList and nameList, always at the same position in both, so the two
 * lists stay parallel. _idx remembers where this slot's entry sits, with -1 meaning not selected;
 * other slots' removals shift it, so a removal finds the entry again by ID.
 */
using UnityEngine;
using Model.DBF;

public class InviteSlot : MonoBehaviour
{
    private FBManager.InviteData _data;

    [SerializeField]
    private UILabel _lblastName;

    [SerializeField]
    private UILabel _lbfirstName;

    [SerializeField]
    private UIToggle _tog;

    private int _idx = -1;

    public void SetData(FBManager.InviteData data)
    {
        _data = data;
        UpdateUI();
    }

    private void UpdateUI()
    {
        _lblastName.text = _data.lastName;
        _lbfirstName.text = _data.firstName;
        _idx = UIFriendController.instance.inviteIDList.FindIndex(x => x == _data.ID);
        _tog.value = (_idx != -1);
    }

    public void OnToggleValueChange()
    {
        if (_tog.value == true && _idx == -1) 
        {
            UIFriendController.instance.inviteIDList.Add(_data.ID);
            UIFriendController.instance.nameList.Add (_data.name);
            _idx = UIFriendController.instance.inviteIDList.Count - 1;
        }

        if (_tog.value == false && _idx != -1)
        {
            _idx = UIFriendController.instance.inviteIDList.IndexOf(_data.ID);
            UIFriendController.instance.inviteIDList.RemoveAt (_idx);
            UIFriendController.instance.nameList.RemoveAt (_idx);
            _idx = -1;
        }
    }
    public void OnAllChange()
    {
        // Turns the toggle on whenever any friend is selected, and off only when the list is
        // empty.
        _tog.value = UIFriendController.instance.inviteIDList.Count > 0;
    }
}
