/*
 * The question panel of the two-player battle (BattleModeB), which is the expedition panel with a
 * second player. The question, its options and the countdown run as in the expedition; the panel
 * registers its view with RoomManager, reports the local answer to BattleModeB as the left side
 * and sends it to the other player, whose answer arrives as the right side (status2P); offline the
 * gate's NPC (BattleNpc) answers there. A round ends when both sides have answered, or when the
 * countdown is over and the other player's answer has not come within a short grace; a side
 * without an answer then counts as wrong.
 */
using UnityEngine;
using System.Collections;

namespace BelsaLix.Socket
{
    public class QuestionPlay : Expedition.Battle.QuestionPlay
    {
        /// <summary>
        /// Seconds past the countdown to wait for the other player's answer.
        /// </summary>
        const float REMOTE_GRACE = 3f;

        public AnswerStatus status2P = new AnswerStatus();

        bool _fightMode;
        float _roundTime;
        PhotonView _view;

        BattleModeB battleMode
        {
            get { return _mainController.GetComponent<BattleModeB>(); }
        }

        protected override void Awake()
        {
            base.Awake();
            // The panel sits in its battle screen, the controller its callbacks go to.
            _mainController = GetComponentInParent<UIExpeditionBattleController>();

            _view = GetComponent<PhotonView>();
            if (RoomManager.instance.isServer)
            {
                _view.viewID = PhotonNetwork.AllocateViewID();
            }
            RoomManager.instance.networkViewQuestionPlay = _view;
        }

        public IEnumerator QAStart(int questionID, float totalTime, bool fightMode)
        {
            _fightMode = fightMode;
            _roundTime = totalTime;
            status2P.Init();
            BattleNpc npc = ((UIBattleController)_mainController).npc;
            if (npc != null)
            {
                npc.StartCoroutine(npc.Answer(totalTime));
            }
            yield return StartCoroutine(QAStart(questionID, totalTime));
        }

        protected override void LeftAnswer(bool correct)
        {
            battleMode.LeftAnswer(correct, true, _fightMode);
            if (RoomManager.instance.isActive)
            {
                _view.RPC("RPC_Answer2P", PhotonTargets.Others, correct, status1P.ansTime);
            }
        }

        protected override IEnumerator WaitAnswer()
        {
            float start = Time.time;
            while (status1P.status == 0 || status2P.status == 0)
            {
                if (status1P.status == 0 && _mainController.timeCircle.passTime >= _roundTime)
                {
                    // Time is up for the local player: a miss, told to the other side at once.
                    status1P.status = 1;
                    status1P.ansTime = 0f;
                    LeftAnswer(false);
                }
                if (Time.time - start >= _roundTime + REMOTE_GRACE)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            _mainController.QAStart = false;
            _mainController.CheckIdle();
            _mainController.timeCircle.Stop();

            if (status1P.status == 0)
            {
                status1P.status = 1;
                status1P.ansTime = 0f;
                LeftAnswer(false);
            }
            if (status2P.status == 0)
            {
                status2P.status = 1;
                status2P.ansTime = 0f;
                battleMode.RightAnswer(false, true, _fightMode);
            }
        }

        [PunRPC]
        public void RPC_Answer2P(bool correct, float ansTime)
        {
            if (status2P.status != 0)
            {
                return;
            }
            status2P.ansTime = correct ? ansTime : 0f;
            status2P.status = correct ? 2 : 1;
            battleMode.RightAnswer(correct, true, _fightMode);
        }
    }
}
