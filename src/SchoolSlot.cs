/*
 * Shows one row of the school ranking. UpdateUI looks up the school by school_id, then fills in
 * the name, the optional shadow and point labels, and the rank number, and picks background
 * sprites by rank.
 */
using UnityEngine;
using Model.DBF;

public class SchoolSlot : MonoBehaviour
{
    private Character.SchoolInfo _data;

    [SerializeField]
    private UILabel _lbSchoolName;

	[SerializeField]
	private UILabel _lbSchoolNameShadow;

    [SerializeField]
    private UILabel _lbSchoolPoint;

    [SerializeField]
    private UILabel _lbSchoolOrder;

    [SerializeField]
    private UISprite _uiOrderBG;

    [SerializeField]
    private UISprite _uiPointBG;

    public void SetData(Character.SchoolInfo data)
    {
        _data = data;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // school_id goes through Convert.ToInt32 before the lookup; an unknown school returns
        // before any label is written.
        SchoolLib _school = DBFManager.schoolLib.Data (System.Convert.ToInt32 (_data.school_id)) as SchoolLib;
        if (_school == null) 
        {
            return;
        }

        _lbSchoolName.text = _school.Name;

		// The shadow, point and background widgets may be left unassigned, so each one is
		// null-checked; the name and order labels are not.
		if (null != _lbSchoolNameShadow)
		{
			_lbSchoolNameShadow.text = _lbSchoolName.text;
		}

        if (null != _lbSchoolPoint)
        {
            _lbSchoolPoint.text = _data.total + " pt";
        }

        _lbSchoolOrder.text = _data.rank.ToString ();
        // Ranks 1 to 3 each get their own pair of order and point backgrounds; every other rank,
        // including 0 or negative values, shares the default pair.
        switch (_data.rank) 
        {
        case 1:
            if (null != _uiOrderBG)
                _uiOrderBG.spriteName = "School006";
            if (null != _uiPointBG)
                _uiPointBG.spriteName = "School009";
            break;
        case 2:
            if (null != _uiOrderBG)
                _uiOrderBG.spriteName = "School007";
            if (null != _uiPointBG)
                _uiPointBG.spriteName = "School010";
            break;
        case 3:
            if (null != _uiOrderBG)
                _uiOrderBG.spriteName = "School008";
            if (null != _uiPointBG)
                _uiPointBG.spriteName = "School011";
            break;
        default:
            if (null != _uiOrderBG)
                _uiOrderBG.spriteName = "School013";
            if (null != _uiPointBG)
                _uiPointBG.spriteName = "School012";
            break;
        }
    }
}
