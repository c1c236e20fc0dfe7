/*
 * Battle mode kept with the last battle (PlayerPrefManager.SetBattleInfo) so that the main scene
 * can reopen the gate list of that mode; ModeA is the school challenge, ModeE the friend battle.
 */
public enum Enum_BattleMode
{
    ModeA = 1,
    ModeB,
    ModeC,
    ModeD,
    ModeE,
}
