/*
 * What a battle screen asks of its battle mode: the round time, giving up, the player's grid and
 * the result for the end screen.
 */
public interface IBattleMode
{
	void SetRoundTime(int time);
	void GiveUp();
	GamePlay.TTT GetMyTTT();
	object GameInfo();
}
