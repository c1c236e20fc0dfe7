/*
 * Kind of a content bundle, by its index in the version file ("0" to "8"); LoadAssetBundle casts the
 * index, so the order is fixed. Scene bundles (2) are skipped.
 */
public enum PackType
{
    StreamingAssets = 0,
    Atlas = 1,
    Scene = 2,
    MyFont = 3,
    Sprite = 4,
    AttachBuilding = 5,
    Npc = 6,
    Sound = 7,
    DBF = 8,
}
