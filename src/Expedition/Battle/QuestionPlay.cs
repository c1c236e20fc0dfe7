/*
 * Runs one quiz question of a team expedition battle as a coroutine. QAStart loads the question,
 * shows its type, text and options, waits until every room player has signalled readiness, then
 * waits for an answer or the time limit and plays the result animations. Option buttons call
 * OnAnswer, which scores through GamePlay.QuestionSys and records the outcome in status1P. In a
 * room, only the player1P client scores, or the master client when no room player matches
 * player1P. Other clients send a finger pointer over RPC, and the scoring client forwards its
 * choice with RPC_Answer. AnswerValid applies a result once per question, whichever path reaches
 * it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Expedition.Battle;
using BelsaLix.Socket.Team;
using System.Reflection;
using System.Linq;
using System;
using Model.DBF;
using ToolLib = NLToolLib.ToolLib;

namespace Expedition.Battle
{
    public class QuestionPlay : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Awake; Open and Close show or hide the whole panel through its alpha.
        /// </summary>
        UIWidget _widget;
        [SerializeField]
        UILabel _lbQuestion;
        [SerializeField]
        UILabel _lbQuestionType;
        [SerializeField]
        UIGrid _optionGrid;
        [SerializeField]
        UILabel _lbAuthor;
        /// <summary>
        /// Row loaded by QAStart. UpdateUI, UpdateOptions and OnAnswer all read it, so they only
        /// work after QAStart has loaded it successfully.
        /// </summary>
        Model.DBF.QuestionLib questionLib;
        [SerializeField]
        GameObject _typeYorN;
        [SerializeField]
        GameObject _typeSort;
        [SerializeField]
        GameObject _typeChoose;
        /// <summary>
        /// Next free slot in _sortAns; a sort answer is only submitted once this reaches 4.
        /// </summary>
        int _sortAnsIdx;
        /// <summary>
        /// Grid slot that holds Option1, the right answer, after UpdateOptions shuffles; answers
        /// are judged by comparing a slot index with it.
        /// </summary>
        int _correctIdx;
        /// <summary>
        /// Answer time limit in seconds; compared with timeCircle.passTime to end WaitAnswer and to
        /// reject late clicks.
        /// </summary>
        float _totalTime;
        /// <summary>
        /// Pointer markers for RPC_Finger: index 0 is this client's own pointer, and 1 and up
        /// follow the order of PhotonNetwork.otherPlayers.
        /// </summary>
        [SerializeField]
        GameObject[] _fingers = new GameObject[2];

        /// <summary>
        /// Answer state of the current question. Init resets it, and it is filled either locally by
        /// OnAnswer or remotely by RPC_Answer.
        /// </summary>
        public AnswerStatus status1P = new AnswerStatus();
        /// <summary>
        /// Sort order picked so far, one label text per click; "-1" marks an unfilled slot.
        /// </summary>
        string[] _sortAns = new string[4] { "-1", "-1", "-1", "-1" };
        [SerializeField]
        protected UIExpeditionBattleController _mainController;
        [SerializeField]
        PhotonView _networkView;
        /// <summary>
        /// Cleared while AreYouOK waits on the scoring client and set again by RPC_IamOK.
        /// </summary>
        bool _IamOk = true;
        public bool canGiveUp = true;

        /// <summary>
        /// True while in a Photon room; decides whether clicks from a client that is not player1P
        /// become finger pointers.
        /// </summary>
        bool _onlineMode { get { return PhotonNetwork.inRoom; } }

        /// <summary>
        /// Only the room server allocates a fresh view ID. The view is then registered with
        /// TeamRoomManager as the question view.
        /// </summary>
        protected virtual void Awake()
        {
            _widget = GetComponent<UIWidget>();

            _networkView = GetComponent<PhotonView>();
            if (TeamRoomManager.instance.isServer)
            {
                _networkView.viewID = PhotonNetwork.AllocateViewID();
            }
            TeamRoomManager.instance.networkViewQuestionPlay = _networkView;
        }

        /// <summary>
        /// The steps run in a fixed order: the mouse is unlocked before options appear, the timer
        /// starts only after the ready barrier, and canGiveUp is cleared once the answer phase
        /// ends. An unknown questionID ends the coroutine before anything is shown, leaving QAStart
        /// false.
        /// </summary>
        public IEnumerator QAStart ( int questionID, float totalTime )
        {
            _mainController.QAStart = false;
            questionLib = DBFManager.questionList.Data( questionID ) as Model.DBF.QuestionLib;
            if( questionLib == null ) yield break;

            _totalTime = totalTime;
            // The time circle gets the limit truncated to whole seconds, so 9.8 becomes 9, while
            // _totalTime keeps the fraction for comparisons.
            _mainController.timeCircle.Init( (int)_totalTime );

            Init();
            UpdateUI();

            MouseLocker.instance.SetMouseLock( false );

            yield return StartCoroutine( QuestionTypeAni() );
            yield return StartCoroutine( WaitQuetion() );
            // Signal is cleared and then raised again by Ready, so this client counts as ready in
            // allReady from here on.
            TeamRoomManager.SetPlayerProp( PhotonNetwork.player, PlayerField.Signal, false );
            Ready();
            // Polled every 0.1 s with no timeout, so the question stalls until every room player
            // has signalled.
            while( !allReady ) // wait all ready
            {
                yield return new WaitForSeconds( 0.1f );
            }

            _mainController.QAStart = true;
            _mainController.timeCircle.Begin();
            UpdateOptions();

            yield return StartCoroutine( WaitAnswer() );
            
            canGiveUp = false;

            yield return StartCoroutine( ShowCorrectAni() );
        }

        /// <summary>
        /// Offline, only this player's Ready property counts. In a room, a player passes with
        /// either Signal or Ready set, and any player with both false makes the result false. An
        /// empty player list yields true.
        /// </summary>
        bool allReady
        {
            get
            {
                bool ready = false;
                if( !PhotonNetwork.inRoom )
                {
                    ready = TeamRoomManager.GetPlayerProp<bool>( PhotonNetwork.player, PlayerField.Ready );
                }
                else
                {
                    PhotonPlayer player;
                    for( int i = 0; i < PhotonNetwork.playerList.Length; i++ )
                    {
                        player = PhotonNetwork.playerList[i];
                        if( !TeamRoomManager.GetPlayerProp<bool>( player, PlayerField.Signal ) && !TeamRoomManager.GetPlayerProp<bool>( player, PlayerField.Ready ) )
                        {
                            return false;
                        }
                    }
                    ready = true;
                }
                return ready;
            }
        }

        void Ready()
        {
            TeamRoomManager.SetPlayerProp( PhotonNetwork.player, PlayerField.Signal, true );
        }

        IEnumerator QuestionTypeAni()
        {
            NGUITools.SetActiveSelf( _lbQuestionType.gameObject, true );
            // Polls the label's Animation every 0.1 s and hides the label once the animation
            // stops.
            while( _lbQuestionType.GetComponent<Animation>().isPlaying )
            {
                yield return new WaitForSeconds( 0.1f );
            }
            NGUITools.SetActiveSelf( _lbQuestionType.gameObject, false );
        }

        IEnumerator WaitQuetion ()
        {
            NGUITools.SetActiveSelf( _lbQuestion.gameObject, true );
            // The author line only appears when UpdateUI left it non-empty, that is, when the
            // row's Author was not "-1".
            NGUITools.SetActiveSelf( _lbAuthor.gameObject, _lbAuthor.text != string.Empty );

            yield return new WaitForSeconds( 2 );
        }

        /// <summary>
        /// Reveals the right option by its label text, not by index. Every option whose text
        /// differs from QuestionSys's answer fades back and hides. The Y background moves to the
        /// matching option's height but keeps its own x. If no label matches, all options hide and
        /// the background stays where it was.
        /// </summary>
        IEnumerator ShowCorrectAni()
        {
            var ans = GamePlay.QuestionSys.instance.GetAns();
            yield return new WaitForSeconds( 0.45f );
            NGUITools.SetActiveSelf( _typeChoose.transform.FindChild( "LeftX" ).gameObject, false );
            NGUITools.SetActiveSelf( _typeChoose.transform.FindChild( "uiNBG" ).gameObject, false );
            List<Transform> childList = _optionGrid.GetChildList();
            Transform t = null;
            GameObject goY = _typeChoose.transform.FindChild( "uiYBG" ).gameObject;
            NGUITools.SetActiveSelf( goY, true );
            for( int i = 0; i < childList.Count; i++ )
            {
                t = childList[i];
                if( t.GetComponentInChildren<UILabel>().text != ans )
                {
                    t.GetComponent<TweenAlpha>().ResetToBeginning();
                    NGUITools.SetActiveSelf( t.gameObject, false );
                }
                else
                {
                    var pos = t.position;
                    pos.x = goY.transform.position.x;
                    goY.transform.position = pos;
                }
            }

            yield return new WaitForSeconds( 1f );
            NGUITools.SetActiveSelf( goY, false );
            NGUITools.SetActiveSelf( _typeChoose.transform.FindChild( "LeftO" ).gameObject, false );
        }

        /// <summary>
        /// Tutorial mode waits only for an answer; otherwise the loop also ends once
        /// timeCircle.passTime reaches _totalTime. After AreYouOK, a status still at 0 is reported
        /// through mode.LeftAnswer exactly as a wrong answer would be.
        /// </summary>
        protected virtual IEnumerator WaitAnswer ()
        {
            if( _mainController.tutorial )
            {
                while( status1P.status == 0 )
                {
                    yield return new WaitForSeconds( 0.1f );
                }
            }
            else
            {
                while( status1P.status == 0 && _mainController.timeCircle.passTime < _totalTime )
                {
                    yield return new WaitForSeconds( 0.1f );
                }
            }
            _mainController.QAStart = false;
            _mainController.CheckIdle();

            yield return StartCoroutine( AreYouOK() );

            _mainController.timeCircle.Stop();
            if( status1P.status == 0 )
            {
                _mainController.mode.LeftAnswer( false, true );
            }
        }

        /// <summary>
        /// Clears per-question state, so a new question starts unanswered, with an empty sort order
        /// and no pending AreYouOK wait.
        /// </summary>
        void Init ()
        {
            status1P.Init();
            _sortAns = new string[4] { "-1", "-1", "-1", "-1" };
            _sortAnsIdx = 0;
            _correctIdx = 0;
            _IamOk = true;
        }

        void UpdateUI ()
        {
            // The question's Catalog picks its type row; a missing row leaves the type label empty
            // instead of failing.
            Model.DBF.QuestionTypeLib questionType = DBFManager.questionTypeLib.Data( questionLib.Catalog ) as Model.DBF.QuestionTypeLib;

            _lbQuestionType.text = questionType != null ? questionType.Name + "題" : string.Empty;

            NGUITools.SetActiveSelf( _lbQuestion.gameObject, false );
            _lbQuestion.text = questionLib.Question + " ?";
            // An Author of "-1" means no author, which keeps the author line hidden in
            // WaitQuetion.
            _lbAuthor.text = questionLib.Author == "-1" ? string.Empty : questionLib.Author;
            NGUITools.SetActiveSelf( _lbAuthor.gameObject, false );

            // Sort and Choose both use the option grid. YorN uses its own panel, and Sort also
            // shows the sort panel.
            NGUITools.SetActiveSelf( _optionGrid.gameObject, questionLib.Type == (int)QuestionLib.QuestionType.Sort || questionLib.Type == (int)QuestionLib.QuestionType.Choose );
            NGUITools.SetActiveSelf( _typeYorN, questionLib.Type == (int)QuestionLib.QuestionType.YorN );
            NGUITools.SetActiveSelf( _typeSort, questionLib.Type == (int)QuestionLib.QuestionType.Sort );

            // Hides every active sprite under the Choose panel; GetComponentsInChildren without
            // arguments skips objects that are already inactive.
            var sprites = _typeChoose.GetComponentsInChildren<UISprite>();
            foreach( var sprite in sprites )
            {
                NGUITools.SetActiveSelf( sprite.gameObject, false );
            }

            switch( (Model.DBF.QuestionLib.QuestionType)questionLib.Type )
            {
            case Model.DBF.QuestionLib.QuestionType.YorN:
                Debug.Log( questionLib.Option1 );
                break;
            case Model.DBF.QuestionLib.QuestionType.Choose:
                Debug.Log( questionLib.Option1 );
                break;
            case Model.DBF.QuestionLib.QuestionType.Sort:
                Debug.Log( string.Format( "{0},{1},{2},{3}", questionLib.Option1, questionLib.Option2, questionLib.Option3, questionLib.Option4 ) );
                break;
            }

            // The full-screen O/X backgrounds from the last result are hidden as well.
            NGUITools.SetActiveSelf( transform.FindChild( "bgO" ).gameObject, false );
            NGUITools.SetActiveSelf( transform.FindChild( "bgX" ).gameObject, false );
        }

        /// <summary>
        /// Runs when an option's fade-in tween finishes and makes that option clickable. In the
        /// tutorial only the option whose object name equals _correctIdx is enabled. This expects
        /// option objects to be named after their grid index, which OnAnswer's int.Parse of the
        /// name also relies on.
        /// </summary>
        public void OnOptionTweenEnd ()
        {
            var sender = UITweener.current;

            if( _mainController.tutorial )
            {
                bool right = sender.name == _correctIdx.ToString();
                sender.GetComponent<UIButton>().enabled = right;
                sender.GetComponent<UIButtonScale>().enabled = right;
            }
            else
            {
                sender.GetComponent<UIButton>().enabled = true;
                sender.GetComponent<UIButtonScale>().enabled = true;
            }
        }

        /// <summary>
        /// Option1 of the row is always the right answer. Shuffling 1..4 spreads the four fields
        /// over the grid slots, and _correctIdx records where Option1 lands. Example: a shuffle of
        /// {3, 1, 4, 2} puts Option3 in slot 0 and Option1 in slot 1, so _correctIdx becomes 1. The
        /// shuffle draws from _mainController.random, the same source GetRandomNumber uses.
        /// </summary>
        void UpdateOptions ()
        {
            if( questionLib.Type != (int)QuestionLib.QuestionType.Sort && questionLib.Type != (int)QuestionLib.QuestionType.Choose ) return;

            int[] numbers = new int[] { 1, 2, 3, 4 };
            ToolLib.Shuffle( numbers, _mainController.random );

            List<Transform> childList = _optionGrid.GetChildList();
            Transform t = null;
            string propName = string.Empty;
            FieldInfo info = null;
            UIButton button = null;
            bool right = false;
            Color c = new Color();
            UISprite sprite = null;
            for( int i = 0; i < numbers.Length; i++ )
            {
                propName = "Option" + numbers[i];

                // Option fields are read by reflection using the name built above. A missing field
                // leaves that slot untouched, but _correctIdx is still updated below.
                info = typeof( QuestionLib ).GetField( propName );
                if( info != null )
                {
                    t = childList[i];
                    button = t.GetComponent<UIButton>();
                    sprite = t.GetChild( 0 ).GetComponent<UISprite>();
                    right = numbers[i] == 1;
                    // The tutorial tints the right option green. All other options, and every
                    // option outside the tutorial, are white.
                    c = right && _mainController.tutorial ? new Color( 0, 1, 0 ) : new Color( 1, 1, 1 );
                    sprite.color = c;
                    // The button is made interactable, but its component and press scaling stay
                    // disabled until the restarted fade-in ends and OnOptionTweenEnd turns them
                    // on.
                    button.isEnabled = true;
                    button.enabled = false;
                    t.GetComponent<UIButtonScale>().enabled = false;
                    t.GetComponent<TweenAlpha>().ResetToBeginning();
                    t.GetComponent<TweenAlpha>().PlayForward();
                    NGUITools.SetActiveSelf( t.gameObject, true );
                    t.GetComponentInChildren<UILabel>().text = (string)info.GetValue( questionLib );
                }
                if( numbers[i] == 1 )
                {
                    _correctIdx = i;
                }
            }
        }

        /// <summary>
        /// Button click handler. It ignores clicks once the question is settled and, outside the
        /// tutorial, after the time limit.
        /// </summary>
        public void OnAnswer ()
        {
            if( status1P.status != 0 )
                return;

            if( _mainController.timeCircle.passTime > _totalTime && !_mainController.tutorial ) return;

            var btn = UIButton.current;
            string ansTxt = btn.name;

            string answer = string.Empty;
            int btnIdx = -1;
            switch( (Model.DBF.QuestionLib.QuestionType)questionLib.Type )
            {
            case Model.DBF.QuestionLib.QuestionType.YorN:
                answer = ansTxt;
                break;
            case Model.DBF.QuestionLib.QuestionType.Sort:
                // Each sort click stores the clicked label. The first three clicks only record it;
                // the fourth builds the answer, so clicks on B, A, D, C give "B,A,D,C" once the
                // trailing comma is removed.
                _sortAns[_sortAnsIdx++] = btn.GetComponentInChildren<UILabel>().text;
                if( _sortAnsIdx < 4 ) return;
                for( int i = 0; i < _sortAns.Length; i++ )
                {
                    answer += _sortAns[i] + ",";
                }
                answer = answer.Remove( answer.LastIndexOf( ',' ) );
                break;
            case Model.DBF.QuestionLib.QuestionType.Choose:
                answer = btn.GetComponentInChildren<UILabel>().text;
                // The Choose slot comes from the button's name, which must be the grid index for
                // the comparison with _correctIdx to hold.
                btnIdx = int.Parse( btn.name );
                break;
            }
            // A yes/no or sort answer has no option of its own: a right one counts as the right option, a wrong one as another.
            if( questionLib.Type != (int)QuestionLib.QuestionType.Choose ) btnIdx = GamePlay.QuestionSys.instance.Answer( answer ) ? _correctIdx : ( _correctIdx + 1 ) % 4;

            // Mapped indices are never negative (a wrong answer with _correctIdx 3 maps to 0), so
            // only a Choose button name that parses below zero stops here.
            if( btnIdx < 0 ) return;

            // A null result here lets the master client go on and answer on player1P's behalf.
            var remotePlayer = TeamRoomManager.GetPlayerByFBID( _mainController.player1P.FBID );
            // 連線模式 + non 1p答題 + (remotePlayer不為null || 我不是Server) == Finger手指
            if( _onlineMode && _mainController.player1P.FBID != FB.UserId )
            {
                if( remotePlayer != null || !PhotonNetwork.isMasterClient )
                {
                    Finger( btnIdx );
                    return;
                }
            }

            // Disabling the clicked option means each Sort option can only be picked once.
            if( questionLib.Type == (int)QuestionLib.QuestionType.Choose || questionLib.Type == (int)QuestionLib.QuestionType.Sort )
            {
                btn.isEnabled = false;
            }

            bool correct = GamePlay.QuestionSys.instance.Answer( answer );
            // A wrong answer records time 0. A right one records the elapsed time capped at the
            // limit, so 12.3 s with a 10 s limit becomes 10.
            status1P.ansTime = correct ? _mainController.timeCircle.passTime : 0;
            status1P.ansTime = Math.Min( _totalTime, status1P.ansTime );
            status1P.chooseIdx = btnIdx;
            if( correct )
            {
                LogUtil.instance.Log( status1P.ansTime.ToString() );
                _mainController.lbLeftToggleTime.text = string.Format( StrUtil.instance.Get( 1101 ), status1P.ansTime );
            }

            // The mouse stays locked until the next QAStart or Close unlocks it.
            MouseLocker.instance.SetMouseLock( true );
            
            // Scoring happens locally before the RPC. The RPC carries the mapped slot index and
            // the recorded time, so other clients replay the same result through AnswerValid.
            AnswerValid();
            if( TeamRoomManager.instance.isActive )
            {
                _networkView.RPC( "RPC_Answer", PhotonTargets.Others, btnIdx, status1P.ansTime );
            }
        }

        /// <summary>
        /// Applies the answer sent by the scoring client. The player1P client ignores it because it
        /// scored locally. An index outside -1 to the last grid slot is dropped; -1 passes this
        /// check, but AnswerValid does nothing with it.
        /// </summary>
        [PunRPC]
        void RPC_Answer ( int ansIdx, float passTime )
        {
            if( _mainController.player1P.FBID == FB.UserId )
                return;

            if( ansIdx < -1 || ansIdx >= _optionGrid.GetChildList().Count )
                return;

            status1P.chooseIdx = ansIdx;
            status1P.ansTime = passTime;
            AnswerValid();
        }

        /// <summary>
        /// Only a client that is not player1P, in an active room with player1P present, waits here.
        /// It asks that player through RPC_AreYouOk, then polls every 0.1 s until RPC_IamOK answers
        /// or that player's Signal property is set.
        /// </summary>
        IEnumerator AreYouOK ()
        {
            if( !TeamRoomManager.instance.isActive ) yield break;
            if( _mainController.player1P.FBID == FB.UserId ) yield break;
            var remotePlayer = TeamRoomManager.GetPlayerByFBID( _mainController.player1P.FBID );
            if( remotePlayer == null ) yield break;

            _networkView.RPC( "RPC_AreYouOk", remotePlayer, PhotonNetwork.player.ID );
            _IamOk = false;
            while( !_IamOk && !TeamRoomManager.GetPlayerProp<bool>( remotePlayer, PlayerField.Signal ) )
            {
                yield return new WaitForSeconds( 0.1f );
            }
        }

        /// <summary>
        /// Applies a result only while status is 0 and a choice exists, so calls from OnAnswer,
        /// RPC_Answer and RPC_IamOK settle the question once. Status becomes 2 when the chosen slot
        /// is _correctIdx and 1 otherwise.
        /// </summary>
        void AnswerValid ()
        {
            bool correct = false;
            if( status1P.status == 0 && status1P.chooseIdx != -1 )
            {
                correct = _correctIdx == status1P.chooseIdx;
                status1P.status = correct ? 2 : 1;
                ShowChooseAni( correct, status1P.chooseIdx );
                LeftAnswer( correct );
                _mainController.timeCircle.Stop();
            }
        }

        /// <summary>
        /// Overridable hook that reports the result to the battle mode.
        /// </summary>
        protected virtual void LeftAnswer ( bool correct ) { _mainController.mode.LeftAnswer( correct, true ); }

        /// <summary>
        /// A chooseIdx of -1 shows nothing; otherwise the object in that grid slot is animated.
        /// </summary>
        void ShowChooseAni ( bool correct, int btnIdx )
        {
            if( btnIdx == -1 ) return;
            var childList = _optionGrid.GetChildList();
            Transform btn = childList[btnIdx];

            StartCoroutine( ShowChooseAni( correct, btn.gameObject ) );
        }

        IEnumerator ShowChooseAni ( bool correct, GameObject now )
        {
            // Only Choose questions get O/X marks; YorN and Sort results show nothing here.
            if( questionLib.Type != (int)QuestionLib.QuestionType.Choose ) yield break;
            GameObject LeftO = _typeChoose.transform.FindChild( "LeftO" ).gameObject;
            GameObject LeftX = _typeChoose.transform.FindChild( "LeftX" ).gameObject;
            GameObject goY = _typeChoose.transform.FindChild( "uiYBG" ).gameObject;
            GameObject goN = _typeChoose.transform.FindChild( "uiNBG" ).gameObject;
            GameObject bgO = transform.FindChild( "bgO" ).gameObject;
            GameObject bgX = transform.FindChild( "bgX" ).gameObject;

            GameObject mark = null;
            GameObject markBg = null;
            // pos is a Vector2, so writing it back to a position sets z to 0, while x and y follow
            // the values assigned below.
            Vector2 pos = Vector2.zero;
            if( now != null )
            {
                // The mark and its background take the chosen option's height but keep their own
                // x; the mark is then raised 4 local units.
                mark = correct ? LeftO : LeftX;
                markBg = correct ? goY : goN;
                pos = now.transform.position;
                pos.x = mark.transform.position.x;
                mark.transform.position = pos;

                Vector3 localPos = mark.transform.localPosition;
                localPos.y += 4;
                mark.transform.localPosition = localPos;

                pos.x = markBg.transform.position.x;
                markBg.transform.position = pos;

                NGUITools.SetActiveSelf( mark, true );

                yield return new WaitForSeconds( 0.45f );
                // After 0.45 s come the sound chosen by correctness, vibration on a wrong answer
                // when enabled, the backgrounds, and a screen shake with argument 0.5 when right
                // and 1 when wrong.
                SoundManager.instance.PlayEventSound( correct ? 4 : 7, true );
                if( !correct && _mainController.vibrate )
                {
                    Handheld.Vibrate();
                }
                NGUITools.SetActiveSelf( markBg, true );
                NGUITools.SetActiveSelf( correct ? bgO : bgX, true );

                StartCoroutine( _mainController.ShakeScreen( correct ? 0.5f : 1 ) );
            }
        }

        public void Open ()
        {
            _widget.alpha = 1;
        }

        /// <summary>
        /// Undoes what a question turned on. It hides the panel, resets and hides every option,
        /// stops the timer, unlocks the mouse and hides the Choose panel's active sprites.
        /// </summary>
        public void Close ()
        {
            _widget.alpha = 0;
            List<Transform> childList = _optionGrid.GetChildList();
            Transform t = null;
            for( int i = 0; i < childList.Count; i++ )
            {
                t = childList[i];
                UISprite sprite = t.GetChild( 0 ).GetComponent<UISprite>();
                sprite.color = new Color( 255, 255, 255 );
                NGUITools.SetActiveSelf( t.gameObject, false );
            }
            _mainController.timeCircle.Stop();
            MouseLocker.instance.SetMouseLock( false );

            var sprites = _typeChoose.GetComponentsInChildren<UISprite>();
            foreach( var sprite in sprites )
            {
                NGUITools.SetActiveSelf( sprite.gameObject, false );
            }
        }

        /// <summary>
        /// Returns a uniform value in [minimum, maximum) from the shared random; for example, 2 and
        /// 5 with NextDouble 0.5 give 3.5.
        /// </summary>
        public float GetRandomNumber ( float minimum, float maximum )
        {
            return (float)_mainController.random.NextDouble() * ( maximum - minimum ) + minimum;
        }

        /// <summary>
        /// Runs on the player1P client. It replies RPC_IamOK to the asking player, or to all others
        /// if that ID is no longer among otherPlayers.
        /// </summary>
        [PunRPC]
        void RPC_AreYouOk ( int senderID )
        {
            var sender = Array.Find( PhotonNetwork.otherPlayers, x => x.ID == senderID );
            if( sender == null )
            {
                _networkView.RPC( "RPC_IamOK", PhotonTargets.Others );
            }
            else
            {
                _networkView.RPC( "RPC_IamOK", sender );
            }
        }

        /// <summary>
        /// Runs AnswerValid once more before releasing AreYouOK, so a choice already received
        /// through RPC_Answer is settled before WaitAnswer continues.
        /// </summary>
        [PunRPC]
        void RPC_IamOK ()
        {
            AnswerValid();
            _IamOk = true;
        }

        /// <summary>
        /// Sent to all clients including this one, so the sender also sees its own pointer.
        /// </summary>
        void Finger ( int btnIdx )
        {
            var childList = _optionGrid.GetChildList();
            if( btnIdx < 0 || btnIdx >= childList.Count ) return;
            _networkView.RPC( "RPC_Finger", PhotonTargets.All, PhotonNetwork.player.ID, btnIdx );
        }

        [PunRPC]
        void RPC_Finger ( int id, int btnIdx )
        {
            var childList = _optionGrid.GetChildList();
            if( btnIdx < 0 || btnIdx >= childList.Count ) return;
            Transform btn = childList[btnIdx];

            int rightFinger = -1; // '0': myFinger, '1~4': getOhterRemotePlayerFinger
            if( id == PhotonNetwork.player.ID )
            {
                rightFinger = 0;
            }
            else
            {
                // An ID not found among otherPlayers stays -1 and is ignored below.
                rightFinger = Array.FindIndex( PhotonNetwork.otherPlayers, x => x.ID == id );
                if( rightFinger != -1 ) rightFinger += 1;
            }

            // Slots beyond the _fingers array are dropped, so with the default two markers only
            // the first other player's pointer shows.
            if( rightFinger != -1 && rightFinger < _fingers.Length )
            {
                Debug.Log( "finger" );
                var pos = _fingers[rightFinger].transform.position;
                pos.y = btn.transform.position.y;
                _fingers[rightFinger].transform.position = pos;

                // The sprite name is "Hand" plus the sender's Photon ID in two digits, so ID 3
                // gives "Hand03".
                _fingers[rightFinger].transform.GetChild( 0 ).GetComponent<UISprite>().spriteName = string.Format( "Hand{0:00}", id );
                _fingers[rightFinger].transform.GetChild( 0 ).GetComponent<UIPlayTween>().Play( true );
            }
        }

        /// <summary>
        /// Per-question answer record. chooseIdx -1 means no choice yet, and ansTime stays 0 unless
        /// a correct answer was recorded.
        /// </summary>
        public class AnswerStatus
        {
            public float ansTime;
            public int status = 0; // 0:Default , 1:Failed , 2:Correct
            public int chooseIdx = -1;

            public void Init ()
            {
                chooseIdx = -1;
                ansTime = 0f;
                status = 0;
            }
        }
    }
}
