/*
 * Fills a purchase confirmation dialog from a positional argument array: two text lines, four cost
 * amounts, then callback info handed to the attached DialogRoot. Each positive amount is matched
 * to an item record whose Act value names the icon sprite. The costs that are found go into the
 * leading icon slots in order, so a slot's position does not map to a fixed item. Awake must run
 * before Open, because Open uses the cached DialogRoot.
 */
using UnityEngine;
using System.Collections.Generic;
using UIFrameWork;

public class UIPayItemDialogController : UIController
{
	#region static instance
	static UIPayItemDialogController _instance = null;
	public static UIPayItemDialogController instance
	{
		get
		{
			if (_instance == null) _instance = UIManager.instance.GetUI<UIPayItemDialogController>();
			return _instance;
		}
	}
	#endregion

	#region public etc
	public override void Open(params object[] values)
	{
		if (visible) return;
		base.Open();

		// With fewer than eight arguments the dialog stays open but unfilled, since base.Open has
		// already run.
		if (values.Length < 8) return;

		SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

		_lbContent1.text = (string)values[0];
		_lbContent2.text = (string)values[1];


		List<string> spriteNames = new List<string>();
		List<int> itemCount = new List<int>();
		Model.DBF.ItemBaseData itemData = null;
		// A cost is skipped when its amount is zero or negative, or when no record is found.
		// Example: values 2 to 5 of 0, 50, 0, 3 fill two slots, the second and fourth items' icons
		// with labels "50" and "3".
		if((int)values[2] > 0)
		{
			itemData = null;
			itemData = DBFManager.itemObjLib.Data(GameBase.ITEM_COIN) as Model.DBF.ItemBaseData;
			if(itemData != null)
			{
				spriteNames.Add(itemData.Act);
				itemCount.Add((int)values[2]);
			}
		}
		if((int)values[3] > 0)
		{
			itemData = null;
			itemData = DBFManager.itemObjLib.Data(GameBase.ITEM_GOLD) as Model.DBF.ItemBaseData;
			if(itemData != null)
			{
				spriteNames.Add(itemData.Act);
				itemCount.Add((int)values[3]);
			}
		}
		if((int)values[4] > 0)
		{
			itemData = null;
			itemData = DBFManager.itemObjLib.Data(GameBase.ITEM_STAMINA) as Model.DBF.ItemBaseData;
			if(itemData != null)
			{
				spriteNames.Add(itemData.Act);
				itemCount.Add((int)values[4]);
			}
		}
		if((int)values[5] > 0)
		{
			itemData = null;
			itemData = DBFManager.itemObjLib.Data(GameBase.ITEM_EXPEDITION) as Model.DBF.ItemBaseData;
			if(itemData != null)
			{
				spriteNames.Add(itemData.Act);
				itemCount.Add((int)values[5]);
			}
		}


		// At most four costs exist, which matches the four-slot arrays; labels are indexed
		// together with sprites.
		for(int i = 0; i < spriteNames.Count; ++i)
		{
			_uiPayItem[i].spriteName = spriteNames[i];
			// Free aspect lets MakePixelPerfect set the sprite to its native size, then
			// BasedOnHeight keeps that ratio when the height changes.
			_uiPayItem[i].keepAspectRatio = UIWidget.AspectRatioSource.Free;
			_uiPayItem[i].MakePixelPerfect();
			_uiPayItem[i].keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			_lbPayItem[i].text = itemCount[i] + string.Empty;
		}
		for(int i = 0; i < spriteNames.Count; ++i) NGUITools.SetActiveSelf(_uiPayItem[i].gameObject, true);
		for(int i = spriteNames.Count; i < _uiPayItem.Length; ++i) NGUITools.SetActiveSelf(_uiPayItem[i].gameObject, false);
		// Runs after the slots are toggled, so hidden slots take no space in the layout.
		_table.Reposition();


		// A ninth argument, when present, is passed on as an extra callback parameter; any later
		// arguments are ignored.
		if(values.Length == 8) _dialog.SetCallBackInfo(values[6].ToString(), values[7] as MonoBehaviour);
		else _dialog.SetCallBackInfo(values[6].ToString(), values[7] as MonoBehaviour, values[8]);
	}

	public override void Close()
	{
		if(!visible) return;
		base.Close();
	}
	#endregion

	#region unity define
	[SerializeField] UILabel _lbContent1;
	[SerializeField] UILabel _lbContent2;
	[SerializeField] UILabel[] _lbPayItem = new UILabel[4];
	[SerializeField] UISprite[] _uiPayItem = new UISprite[4];
	[SerializeField] UITable _table;

	DialogRoot _dialog;
	#endregion

	#region system function
	void Awake()
	{
		_dialog = GetComponent<DialogRoot>();
	}
	#endregion
}
