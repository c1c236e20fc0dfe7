/*
 * The NPC animator's "status" values. The upper-case names used by the two-player battle are the
 * same motions as the expedition ones.
 */
namespace GamePlay
{
	public enum NpcMotion
	{
		Idle = 0,
		Chat = 1,
		Battle = 2,
		BattleSkill = 3,
		Attack = 4,
		Hurt = 5,
		GoodMove = 6,
		BadMove = 7,
		Win = 8,
		Defeated = 9,

		ATTACK = Attack,
		HURT = Hurt,
		WIN = Win,
		LOSE = Defeated,
	}
}
