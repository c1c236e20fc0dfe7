/*
 * Item model filled from the item table. The id constructor looks the id up and copies its name
 * and type, while the empty constructor keeps the field defaults.
 */
using System;
using Model.DBF;
namespace Model.Item
{
	/// <summary>
    /// 道具基础类
    /// </summary>
	public class ItemBase  
	{
		public ItemBase(){}
        public ItemBase(int id)
        {
            Init(id);
        }
        
        private void Init(int id)
        {
			ItemBaseData item_data=DBFManager.itemObjLib.Data(id) as ItemBaseData;
            // If the id is missing or its row is not an ItemBaseData, Init returns early. Field
            // initializers have already run by then, so GUID stays -1 and the default name and
            // type remain.
            if (item_data == null)
            {
                return;
            }
            this.GUID = id;
			this.name = item_data.Name;
			// The table's integer Type is cast straight to Enum_ItemType.
			this.type =(Enum_ItemType)item_data.Type;
        }

        //道具GUID
        public int GUID = -1;
        /// <summary>
        /// 显示名
        /// </summary>
        public string name = "我是天邊一朵雲";
		/// <summary>
		/// 道具数量
		/// </summary>
		public int count=0;

        /// <summary>
        /// 道具类型
        /// </summary>
        public Enum_ItemType type = Enum_ItemType.Normal;
	}
}
