/*
 * Posts stories to the player's Facebook feed through the Graph API ("me/feed", POST).
 * FeedLeaderBoard shares the school's place on the leaderboard: language text 602 ("{0}" school
 * name, "{1}" rank) as the message and the fan page as the link. The result is only logged.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook;

public class FBFeed
{
    private static FBFeed _instance = null;
    public static FBFeed instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FBFeed();
            }
            return _instance;
        }
    }

    public void FeedLeaderBoard(int rank)
    {
        string schoolName = Character.ins != null ? Character.ins.schoolName : string.Empty;

        Dictionary<string, string> form = new Dictionary<string, string>();
        form["message"] = string.Format(StrUtil.instance.Get(602), schoolName, rank);
        form["link"] = GameBase.fansUrl;

        FB.API("me/feed", HttpMethod.POST, FeedCallBack, form);
    }

    private void FeedCallBack(FBResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("FBFeed error: " + result.Error);
            return;
        }
        Debug.Log("FBFeed posted: " + result.Text);
    }
}
