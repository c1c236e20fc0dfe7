/*
 * The gate's NPC in a school challenge, the guest of BattleModeB when no room is active: the
 * player hosts (RoomManager.isServer) and the NPC, playing on the same screen, is ready for each
 * next mode at once and answers each question as the gate's difficulty says: right at a rate and
 * after a response time drawn from DiffcultLib's CorrectRate and ResponseRange, wrong when that
 * time runs past the round.
 */
using UnityEngine;
using System.Collections;
using Model.DBF;

public class BattleNpc : MonoBehaviour
{
    UIBattleController _mainController;

    void Awake()
    {
        _mainController = GetComponent<UIBattleController>();
    }

    // Ready for the next mode each frame after the mode's own Update (BattleNpc is added after
    // BattleModeB), so a mode change that BattleModeB starts in its Update waits for the next
    // frame, as it waits for a guest.
    void Update()
    {
        SendMessage("RecvClientReady_C", SendMessageOptions.DontRequireReceiver);
    }

    public IEnumerator Answer(float totalTime)
    {
        DiffcultLib diff = _mainController.diffcultLib;
        int rate = Random.Range(diff.CorrectRate[0], diff.CorrectRate[1] + 1);
        float time = Random.Range((float)diff.ResponseRange[0], (float)diff.ResponseRange[1]);

        while (!_mainController.QAStart)
        {
            yield return null;
        }
        // Its own clock: the countdown stops when the player answers.
        float start = Time.time;
        while (_mainController.QAStart && Time.time - start < System.Math.Min(time, totalTime))
        {
            yield return null;
        }
        if (!_mainController.QAStart)
        {
            yield break;
        }
        _mainController.questionPlay.RPC_Answer2P(time < totalTime && Random.Range(0, 100) < rate, time);
    }
}
