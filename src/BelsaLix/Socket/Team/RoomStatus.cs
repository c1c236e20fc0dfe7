/*
 * Stage of a team room: gathering players, start sent to every player, battle running.
 */
namespace BelsaLix.Socket.Team
{
    public enum RoomStatus
    {
        INIT,
        PREPARE,
        INGAME,
    }
}
