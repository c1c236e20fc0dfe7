/*
 * Shows one announcement's title, time and type icon. The sprite name is "Type" plus the Type
 * value, e.g. Type 2 gives "Type2". The new marker is shown only when the caller passes read as
 * false.
 */
using UnityEngine;
using Model.DBF;

public class NewsSlot : MonoBehaviour
{
    [SerializeField]
    private UILabel _lbTitle;

    [SerializeField]
    private UILabel _lbTime;

    [SerializeField]
    private UISprite _uiType;

    [SerializeField]
    private GameObject _goNew;

    private AnnouncementLib _data;
	private bool _read;

	public void SetData(AnnouncementLib data, bool read)
    {
        _data = data;
		_read = read;
        UpdateUI();
    }

    private void UpdateUI()
    {
        NGUITools.SetActiveSelf(_goNew, false);
        _lbTitle.text = _data.Title;
        _lbTime.text = _data.Time;

        _uiType.spriteName = string.Format("Type{0}",_data.Type);

		NGUITools.SetActiveSelf(_goNew, !_read);
    }

}
