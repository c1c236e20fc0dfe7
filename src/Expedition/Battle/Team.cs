/*
 * Builds the player's expedition team from the expedition team list and tracks whose turn it is.
 * The constructor makes one BattlePlayer per non-null entry. It uses local data for this user and
 * room player properties (attack and HP ranks, sentences) for the others. Team attack and HP come
 * from the expedition ability.
 */
using System.Collections.Generic;

namespace Expedition.Battle
{
    public class Team
    {
        public List<BattlePlayer> list = new List<BattlePlayer>() ;
        public int ATK;
        public int maxHp;
        public int nowHp;
        int _order;

        public List<string[]> sentencesList = new List<string[]>();

        public SkillEffect skillEffect = new SkillEffect();

        public Team ()
        {
            var infos = Character.ins.expeditionInfo.teamList;
            Character.ExpeditionPlayer info= null;
            BattlePlayer player = null;
            int atkRank = 1;
            int hpRank = 1;
            for( int i = 0; i < infos.Count; i++ )
            {
                info = infos[i];
                if( info == null ) continue;
                if( info.FBID == FB.UserId )
                {
                    player = new BattlePlayer( info.playerRank, info.charID, info.charLv );
                    // sentencesList stays aligned with list, with one entry per added player.
                    sentencesList.Add( Character.ins.sentences );
                }
                else
                {
                    atkRank = BelsaLix.Socket.Team.TeamRoomManager.GetPlayerProp<int>( info.FBID, BelsaLix.Socket.Team.PlayerField.ATK );
                    hpRank = BelsaLix.Socket.Team.TeamRoomManager.GetPlayerProp<int>( info.FBID, BelsaLix.Socket.Team.PlayerField.HP );
                    player = new BattlePlayer( info.playerRank, info.charID, info.charLv, info.SkillPower, atkRank, hpRank );
                    sentencesList.Add( BelsaLix.Socket.Team.TeamRoomManager.GetPlayerProp<string[]>( info.FBID, BelsaLix.Socket.Team.PlayerField.Sentences ) );
                }
                list.Add( player );
                player.team = this;
                player.FBID = info.FBID;
            }
            ATK = Character.ins.expeditionInfo.ability.atk;
            nowHp = maxHp = Character.ins.expeditionInfo.ability.hp;
        }

        /// <summary>
        /// _order starts at 0, so the first listed player acts first.
        /// </summary>
        public BattlePlayer nowPlayer { get { return list[_order]; } }

        /// <summary>
        /// Returns the player num turns ahead, wrapping around, or null when num is not below the
        /// team size. With 3 players and _order 2, num 2 gives index 1.
        /// </summary>
        public BattlePlayer GetNextPlayer ( int num )
        {
            if( num < list.Count )
            {
                return list[( _order + num ) % list.Count];
            }
            return null;
        }

        /// <summary>
        /// Advances the turn in a cycle, back to 0 after the last player.
        /// </summary>
        public void ChangePlayer ()
        {
            _order = ( _order += 1 ) % list.Count;
        }
    }
}
