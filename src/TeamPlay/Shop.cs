/*
 * Lists the expedition store rows from teamPlayStoreLib in a recycled grid and runs a purchase in
 * three steps. OnBuyClick takes a slot name holding a GUID, checks the price item and the space
 * for the goods, caches _buyObj and _buyItemObj, and opens a pay dialog. OnConfirm sends the
 * purchase with that GUID. BuyItemSuccess then deducts the price and hands out the goods from the
 * cached rows, so those rows must still describe the confirmed purchase when it runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeamPlay
{
    public class Shop : MonoBehaviour
    {
        [SerializeField]
        UIPlayAnimation _openPA;
        [SerializeField]
        UIPlayAnimation _closePA;
        [SerializeField]
        UIGrid _dataGrid;
        UIMyWrapContent _wrap;
        [SerializeField]
        UIScrollView _scrollView;
        /// <summary>
        /// Holds store rows as plain objects, and each is cast to AnabasisShopLib when a slot is
        /// filled.
        /// </summary>
        private object[] _data = new object[0];

        [SerializeField]
        UILabel _lbPoint;

        private void Awake()
        {
            _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
            _wrap.onInitializeItem += ItemChange;
        }

        private void OnDestroy()
        {
            _wrap.onInitializeItem -= ItemChange;
        }

        public void Open()
        {
            _openPA.Play(true);
            UpdateUI();
        }

        public void Close()
        {
            _closePA.Play(true);
        }

        void UpdateUI()
        {
            _data = DBFManager.teamPlayStoreLib.GetList();
            // Keeps the wrap range at five rows or more. For example, 3 store rows give maxIndex
            // 4.
            _wrap.maxIndex = Mathf.Max(4, _data.Length - 1);
            List<Transform> allChild = _dataGrid.GetChildList();
            Transform t = null;
            ShopSlot slot = null;
            for (int i = 0; i < allChild.Count; i++)
            {
                t = allChild[i];
                // Each filled slot is renamed to its row's GUID, which OnBuyClick later parses
                // back. Slots past the data are hidden.
                if (i < _data.Length)
                {
                    slot = t.GetComponent<ShopSlot>();
                    slot.SetData(_data[i] as Model.DBF.AnabasisShopLib);
                    slot.name = (_data[i] as Model.DBF.AnabasisShopLib).GUID.ToString();
                }
                else
                {
                    NGUITools.SetActiveSelf(t.gameObject, false);
                }
            }
            _dataGrid.Reposition();
            _scrollView.ResetPosition();
            _lbPoint.text = Character.ins.expeditionInfo.point.ToString();
        }

        private void ItemChange(GameObject go, int wrapIndex, int realIndex)
        {
            // A realIndex outside the data leaves the row as it is.
            if (realIndex < 0 || realIndex >= _data.Length)
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                ShopSlot slot = go.GetComponent<ShopSlot>();
                slot.SetData(_data[realIndex] as Model.DBF.AnabasisShopLib);
                slot.name = (_data[realIndex] as Model.DBF.AnabasisShopLib).GUID.ToString();
            }
        }
        public void OnBtnClick()
        {
            switch (UIButton.current.name)
            {
                case "btnBack":
                    if (UIExpeditionController.instance.tweening)
                    {
                        return;
                    }
                    SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK);
                    UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Menu);
                    break;
            }
        }

        /// <summary>
        /// Set by OnBuyClick and read by BuyItemSuccess; a new OnBuyClick replaces both.
        /// </summary>
        Model.DBF.AnabasisShopLib _buyObj;
        Model.DBF.ItemBaseData _buyItemObj;
        public void OnBuyClick(string name)
        {
            // The name must be a decimal integer string, as UpdateUI and ItemChange set it.
            int Guid = System.Convert.ToInt32(name);
            _buyObj = DBFManager.teamPlayStoreLib.Data(Guid) as Model.DBF.AnabasisShopLib;
            if (_buyObj == null) { return; }
            _buyItemObj = DBFManager.itemObjLib.Data(_buyObj.ItemID) as Model.DBF.ItemBaseData;
            // The price check runs before the space check, and each failure shows its own dialog
            // and stops.
            if (!Character.CheckDelItem(_buyObj.PayItem,_buyObj.Pay))
            {
                Model.DBF.ItemBaseData item = DBFManager.itemObjLib.Data(_buyObj.PayItem) as Model.DBF.ItemBaseData;
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK,string.Format(StrUtil.instance.Get(100001),item.Name) });
                return;
            }
            if(!Character.CheckAddItem(_buyObj.ItemID,_buyObj.Value))
            {
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(100006) });
                return;
            }
            string itemName = string.Format(StrUtil.instance.Get(1725), _buyItemObj.Name);
            string btnText = StrUtil.instance.Get(100007);
            // Only the last cost slot carries the price. The GUID array is handed to OnConfirm as
            // param.
            UIPayItemDialogController.instance.OpenTween(new object[] 
            { 
                itemName,
                btnText,
                0,//cash
                0,//coin
                0,//hp
                _buyObj.Pay,//chem
                "OnConfirm", this,
                    new object[] { Guid }
            });
        }

        public void OnConfirm(DialogOption.OptionType option, params object[] param)
        {
            if (option != DialogOption.OptionType.OK) { return; }
            int Guid = (int)param[0];
            // Only the GUID is sent here; the local item changes wait for BuyItemSuccess.
            BelsaLix.NetworkLib.instance.SendBuyAnabasisItem(Character.ins.uid, Guid);
        }

        public void BuyItemSuccess(object[] stoneAry)
        {
            // The price is taken only now, when the purchase is reported as successful.
            Character.DelItem(_buyObj.PayItem, _buyObj.Pay);
            if (_buyItemObj.Type == (int)Enum_ItemType.Npc)//NPC
            {
                Character.GiveItem(_buyObj.ItemID, _buyObj.Value);
                Model.DBF.ItemNpcData npc = DBFManager.itemObjLib.Data(_buyObj.ItemID) as Model.DBF.ItemNpcData;
                UILotteryController.instance.ShowGetNpc(npc.NpcID);
            }
            else if (_buyItemObj.Type == (int)Enum_ItemType.Stone)//Stone
            {
                // Each stone ID in stoneAry is given once when CheckDelItem(id, 1) fails for it.
                // The last ID in the array picks the stone that is shown.
                int stoneID = 0;
                for (int i = 0; i < stoneAry.Length; i++)
                {
                    stoneID = int.Parse(stoneAry[i].ToString());
                    if (!Character.CheckDelItem(stoneID, 1))
                    {
                        Character.GiveItem(stoneID, 1);
                    }
                }
                Model.DBF.ItemNpcData stone = DBFManager.itemObjLib.Data(stoneID) as Model.DBF.ItemNpcData;
                UILotteryController.instance.ShowGetStone(stone.NpcID,stoneID);
            }
            else
            {
                Character.GiveItem(_buyObj.ItemID, _buyObj.Value);
                UIRewardDialogController.instance.OpenTween(new object[] { _buyObj.ItemID, _buyObj.Value });
            }
            // The point label is redrawn after the item changes.
            _lbPoint.text = Character.ins.expeditionInfo.point.ToString();
        }
    }
}
