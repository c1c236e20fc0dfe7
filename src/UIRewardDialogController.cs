/*
 * Shows a reward dialog from a flat list of item ID and amount pairs and reveals the slots one
 * after another. Open parses the pairs, and UpdateUI fills or hides table slots and sets their
 * alpha to zero. The OpenAni coroutine then plays each slot's animation, waiting one clip length
 * between slots. Closing while a tutorial is active advances the tutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UIFrameWork;

public class UIRewardDialogController : UIController 
{
	#region static instance
	static UIRewardDialogController _instance = null;
	public static UIRewardDialogController instance
	{
		get
		{
			if (_instance == null) _instance = UIManager.instance.GetUI<UIRewardDialogController>();
			return _instance;
		}
	}
	#endregion

	#region public etc
	class Item
	{
		public int ItemID;
		public int Value;
	}
	List<Item> _rewardList = new List<Item>();

	public override void Open(params object[] values)
	{
		base.Open();

		// Only 2, 4 or 6 values are accepted, so there are at most three rewards; any other count
		// closes the dialog right after it opens.
		if(values.Length > 6 || values.Length <= 0 || values.Length%2 != 0)
		{
			Close();
			return;
		}

		_rewardList.Clear();

		Item item;
		for(int i = 0; i < values.Length/2; ++i)
		{
			item = new Item();
			// Even indexes hold item IDs and odd indexes hold amounts: (7, 100, 9, 5) gives two
			// rewards.
			item.ItemID = (int)values[(i*2)];
			item.Value = (int)values[(i*2) + 1];
			_rewardList.Add(item);
		}
		UpdateUI();
		SoundManager.instance.PlayEventSound(30);
	}

	public override void Close()
	{
		if(TutorialManager.instance.isActive)
		{
			TutorialManager.instance.NextFrame();
		}
		base.Close();
	}
	#endregion

	#region unity define
	[SerializeField] private UITable _rewardTable;
	#endregion

	#region private
	void UpdateUI()
	{
		List<Transform> slotList = _rewardTable.GetChildList();
		Transform slot;

		for(int i = 0; i < slotList.Count; ++i)
		{
			// Slots beyond the reward count are hidden.
			NGUITools.SetActiveSelf(slotList[i].gameObject, i < _rewardList.Count);
			if(i < _rewardList.Count)
			{
				slot = slotList[i];
				Model.DBF.ItemBaseData itemData = DBFManager.itemObjLib.Data(_rewardList[i].ItemID) as Model.DBF.ItemBaseData;

				slot.FindChild("Table/uiIcon").GetComponent<UISprite>().spriteName = itemData.Act;
				slot.FindChild("Table/lbVal").GetComponent<UILabel>().text = _rewardList[i].Value.ToString();

				Transform table = slot.FindChild("Table");
				table.GetComponent<UITable>().Reposition();
				// Both fades start at zero, so filled slots stay invisible until their animation
				// plays.
				table.GetComponent<AnimatedAlpha>().alpha = 0;
				slot.FindChild("uiBg").GetComponent<AnimatedAlpha>().alpha = 0;
			}
		}
		_rewardTable.Reposition();
		StartCoroutine(OpenAni());
	}

	IEnumerator OpenAni()
	{
		List<Transform> slotList = _rewardTable.GetChildList();
		// Waits before the first reveal, and each later slot waits for the previous clip's length,
		// so the reveals run in sequence.
		yield return new WaitForSeconds(0.9f);
		for(int i = 0; i < _rewardList.Count; ++i)
		{
			if(i>=slotList.Count) break;

			slotList[i].GetComponent<UIPlayAnimation>().Play(true, false);
			Animation ani = slotList[i].GetComponent<Animation>();
			yield return new WaitForSeconds(ani.clip.length);
		}
	}
	#endregion
}
