/*
 * Shared table codes. ItemType is the Type column of the shop table (ShopLib): Storage rows are
 * the top-up items sold for real money through the store (their SkuID is the store's product id).
 */
public class Define
{
    public enum ItemType
    {
        Hp = 1,
        Coin = 2,
        Storage = 3,
    }
}
