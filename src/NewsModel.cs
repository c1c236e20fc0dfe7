/*
 * Announcement codes. RewardFlag is the RewardFlag column of the announcement table
 * (AnnouncementLib): HaveReward rows carry a reward the player can claim.
 */
public class NewsModel
{
    public enum RewardFlag
    {
        NoReward = 0,
        HaveReward = 1,
    }
}
