/*
 * The school list from the school table, one grid child per school (named by its id, label set to
 * its name). Clicking a school selects it as MySchoolID; OK sends SendChangeSchool when it differs
 * from the player's (the reply stores it and reopens the player card), Cancel goes back.
 */
using UnityEngine;
using System.Collections.Generic;
using Model.DBF;
using BelsaLix;

/// <summary>
/// Keeps the chosen school as a string id in MySchoolID, starting from the player's own school each
/// time the screen opens. Grid child names carry the school ids, so a click reads its id straight
/// from the button name, and UpdateUI turns it back into an int to find the name shown.
/// </summary>
public class UISchoolController : UIFrameWork.UIController
{
    static UISchoolController _instance = null;
    public static UISchoolController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UISchoolController>();

            return _instance;
        }
    }

    [SerializeField]
    UIGrid _dataGrid;
    [SerializeField]
    UILabel _lbMySchool;

    public string MySchoolID = string.Empty;

    public override void Open(params object[] values)
    {
        base.Open();
        // Resetting here drops a choice left by an earlier Cancel, and it must come before
        // UpdateUI, which parses this string.
        MySchoolID = Character.ins.schoolID.ToString();

        object[] data = DBFManager.schoolLib.GetList();
        List<Transform> childList = _dataGrid.GetChildList();
        // Child i shows table row i; children past the last row are hidden, and rows past the last
        // child are not shown.
        for (int i = 0; i < childList.Count; i++)
        {
            if (i < data.Length)
            {
                SchoolLib school = data[i] as SchoolLib;
                childList[i].name = school.GUID.ToString();
                childList[i].GetComponentInChildren<UILabel>().text = school.Name;
            }
            else
                NGUITools.SetActiveSelf(childList[i].gameObject, false);
        }
        _dataGrid.Reposition();
        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    void UpdateUI()
    {
        SchoolLib school = DBFManager.schoolLib.Data(System.Convert.ToInt32(MySchoolID)) as SchoolLib;
        // An id missing from the table shows an empty label.
        _lbMySchool.text = school == null ? string.Empty : school.Name;
    }

    public void OnSchoolClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        MySchoolID = UIButton.current.name;
        UpdateUI();
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        switch (UIButton.current.name)
        {
            case "btnOK":
                // Compared as strings, since child names hold the ids as text. An unchanged school
                // just returns to the player card; a changed one closes without reopening it here.
                if (MySchoolID != Character.ins.schoolID.ToString())
                {
                    Close();
                    NetworkLib.instance.SendChangeSchool(Character.ins.uid, MySchoolID);
                    break;
                }
                Close();
                UIPlayerInfoController.instance.OpenTween();
                break;
            case "btnCancel":
                Close();
                UIPlayerInfoController.instance.OpenTween();
                break;
        }
    }
}
