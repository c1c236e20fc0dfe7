/*
 * Shows one shop entry from an AnabasisShopLib record. The item and the pay item are both looked
 * up in the item table, and if either is missing the slot is left unchanged. The item type decides
 * which atlas, sprite name and info text are used, and the pay price sits in a table that is
 * re-laid out after its text changes.
 */
using UnityEngine;
using Model;
using Model.Item;

namespace TeamPlay
{
    public class ShopSlot : MonoBehaviour
    {
        Model.DBF.AnabasisShopLib _data;

        [SerializeField]
        UISprite _uiItem;

        [SerializeField]
        UISprite _uiPayItem;

        [SerializeField]
        UILabel _lbItem;

        [SerializeField]
        UILabel _lbItemInfo;

        [SerializeField]
        UILabel _lbItemVal;

        [SerializeField]
        UILabel _lbPayVal;

        [SerializeField]
        UITable _tabPay;

        [SerializeField]
        UIAtlas _expedition;

        [SerializeField]
        UIAtlas _npcHead;

        public void SetData(Model.DBF.AnabasisShopLib data)
        {
            _data = data;

            UpdateUI();
        }

        void UpdateUI()
        {
            Model.DBF.ItemBaseData item = DBFManager.itemObjLib.Data(_data.ItemID) as Model.DBF.ItemBaseData;
            Model.DBF.ItemBaseData itemPay = DBFManager.itemObjLib.Data(_data.PayItem) as Model.DBF.ItemBaseData;

            if (item == null || itemPay == null)
                return;
            
            _lbItem.text = item.Name;

            // Stone and Normal use the expedition atlas with a "store_" prefix (Act "x" gives
            // "store_x"), while Npc and RandomStone use the raw Act name in the NPC head atlas.
            // Any other type leaves the previous sprite and texts in place.
            switch ((Enum_ItemType)item.Type)
            {
                case Enum_ItemType.Stone:
                case Enum_ItemType.Normal:
                    _uiItem.atlas = _expedition;
                    _uiItem.spriteName = "store_" + item.Act;
                    _lbItemInfo.text = StrUtil.instance.Get(1719);
                    _lbItemVal.text = string.Format(StrUtil.instance.Get(1722), _data.Value);
                    break;
                case Enum_ItemType.Npc:
                    _uiItem.atlas = _npcHead;
                    _uiItem.spriteName = item.Act;
                    _lbItemInfo.text = StrUtil.instance.Get(1720);
                    // NPC entries show no quantity, so any old value text is cleared.
                    _lbItemVal.text = string.Empty;
                    break;
                case Enum_ItemType.RandomStone:
                    _uiItem.atlas = _npcHead;
                    _uiItem.spriteName = item.Act;
                    _lbItemInfo.text = StrUtil.instance.Get(1721);
                    _lbItemVal.text =string.Format(StrUtil.instance.Get(1722), _data.Value);
                    break;
            }

            // Resizes the sprite to the native size of whichever sprite was just chosen.
            _uiItem.MakePixelPerfect(); 

            _uiPayItem.spriteName = itemPay.Act;

            _lbPayVal.text = _data.Pay.ToString();

            // Re-lays out the pay row so the icon and price fit the new price width.
            _tabPay.Reposition();
        }
    }
}
