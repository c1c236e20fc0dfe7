/*
 * Opens the pop-up messages that the server replies and the player state raise. NpcLevelUp opens
 * the NPC level-up screen (UINpcLevelUpController has already taken the NPC id). OpenWorldRank
 * shows last week's leaderboard result of a school in the sprite-title dialog: the school's
 * picture as the title and language text 601 ("{0}" school name, "{1}" score) as the message.
 * lastUpdateLeaderBoardTick keeps when the leaderboard was last fetched (server time ticks).
 */
using Model.DBF;

public class MessageManager
{
    public enum MessageDialog
    {
        NpcLevelUp,
        WorldRank,
    }

    private static MessageManager _instance = null;
    public static MessageManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MessageManager();
            }
            return _instance;
        }
    }

    public long lastUpdateLeaderBoardTick = 0;

    private string _rankTitle = string.Empty;
    private string _rankContent = string.Empty;

    public void OpenMessageDialog(MessageDialog type)
    {
        switch (type)
        {
            case MessageDialog.NpcLevelUp:
                UINpcLevelUpController.instance.OpenTween();
                break;
            case MessageDialog.WorldRank:
                UISpriteTitleDialogController.instance.OpenTween(_rankTitle, _rankContent);
                break;
        }
    }

    public void OpenWorldRank(string schoolID, string score)
    {
        int id = 0;
        int.TryParse(schoolID, out id);
        SchoolLib school = DBFManager.schoolLib.Data(id) as SchoolLib;

        _rankTitle = school != null ? school.Pic : string.Empty;
        _rankContent = string.Format(StrUtil.instance.Get(601), school != null ? school.Name : schoolID, score);

        OpenMessageDialog(MessageDialog.WorldRank);
    }
}
