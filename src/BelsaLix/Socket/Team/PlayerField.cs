/*
 * Keys of a team room player's Photon properties; a property is stored under the int value. The
 * upper-case keys are the player's profile shown in the room (set when entering a room) and
 * ISREADY is the room's ready button, which TeamRoomManager.PropertiesIndex.Ready names too.
 * Signal is the battle's step signal, and Ready is the same key under the name the question panel
 * uses; SyncViewID marks a player waiting for the host's view ids; Quit marks an idle player dropped.
 */
namespace BelsaLix.Socket.Team
{
    public enum PlayerField
    {
        FBID = 0,
        LEVEL = 1,
        SCHOOLID = 2,
        SCHOOLLV = 3,
        SCHOOLSCORE = 4,
        ROUND = 5,
        ROUNDWIN = 6,
        CHARID = 7,
        CHARLV = 8,
        ATK = 9,
        HP = 10,
        Sentences = 11,
        ISREADY = 12,
        Signal = 13,
        SyncViewID = 14,
        Quit = 15,

        Ready = Signal,
    }
}
