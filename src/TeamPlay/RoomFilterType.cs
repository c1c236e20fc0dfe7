/*
 * Which team rooms the room list shows: all, those of stages the player may enter, those hosted by
 * Facebook friends, or those of the player's next team stage.
 */
namespace TeamPlay
{
    public enum RoomFilterType
    {
        All,
        CanChallenge,
        Friend,
        TargetStage,
    }
}
