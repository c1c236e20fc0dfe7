/*
 * Builds items from table ids. The one-argument CreateItem checks that the row exists, logs and
 * returns null if it does not, and otherwise passes the id and the row's type to the two-argument
 * overload.
 */
using System;
using UnityEngine;
using Model.Item;
using Model.DBF;
/// <summary>
/// 工场类 生产物品
/// </summary>
public class ItemFactory
{

    public ItemFactory()
    {

    }
    /// <summary>
    /// 生产物品
    /// </summary>
    /// <returns></returns>
    /// <param name="GUID">Guid.</param>
    public static ItemBase CreateItem(int GUID)
    {       
        ItemBaseData itemTable = DBFManager.itemObjLib.Data(GUID) as ItemBaseData;
        if (itemTable == null)
        {
            Debug.LogError("Item not Exists: " + GUID);
            return null;
        }
        return CreateItem(GUID, (Enum_ItemType)itemTable.Type);
    }
    /// <summary>
    /// Returns a plain ItemBase whose constructor repeats the table lookup, so when this overload
    /// is called directly with an unknown GUID it returns an item with GUID -1 rather than null.
    /// </summary>
    public static ItemBase CreateItem(int GUID, Enum_ItemType type)
    {
		//道具
		return new ItemBase(GUID);
    }
}
