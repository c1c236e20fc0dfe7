/*
 * Item kind, the integer Type column of the item tables (ItemBaseData.Type) cast as it is.
 * 3 is a companion (NPC) and 4 a companion's stone, as TeamPlay/Shop.cs tests them.
 */
public enum Enum_ItemType
{
    Normal = 1,
    Npc = 3,
    Stone = 4,
    RandomStone = 5,
}
