/*
 * Runs one scripted tutorial by sampling its animation one frame at a time and, after each sample,
 * calling the handlers of that frame's animation events by name. Those handlers type out NPC
 * lines, place hint text and aim the hint button at a real interface button. A tap skips the
 * typing or moves on. When the lines run out or a "[Stop]" marker comes up, the next frame is
 * sampled. TutorialManager sets the start frame and the object name before Start runs, and it ends
 * the run once a frame lies past the clip.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Tutorial : MonoBehaviour {
	[SerializeField] UILabel _lbNpcTalk = null;
	[SerializeField] TypewriterEffect _typewritter = null;
	[SerializeField] UILabel _lbHintText = null;
	[SerializeField] UILabel _lbHintBtnText = null;
	private Queue<string> _npcTalkingQueue = new Queue<string>();
	private Dictionary<string, string> _hintDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Moves 0 to 1 in NpcTalking, 1 to 2 when typing ends or a tap skips it, and back to 0 in
	/// TalkEndProc.
	/// </summary>
	private int _talkingStatus = 0; // 0:idle, 1:typewriting, 2:typewriting end

	private Dictionary<int, List<AnimationEvent>> _aniEvents = new Dictionary<int, List<AnimationEvent>>();
	/// <summary>
	/// Set by StartFrame, which must run before Start so the first sample begins here.
	/// </summary>
	private int _startFrame = 1;
	private int _currentFrame = 0;

	public void StartFrame(int frame = 1) {
		_startFrame = frame;
	}

	void Start() {
		int iLayer = LayerMask.NameToLayer("Tutorial");
		NGUITools.SetLayer(gameObject, iLayer);
		NGUITools.SetChildLayer(transform, iLayer);

		TextAsset tTextAsset = TutorialManager.instance.npcTalkAsset;
		Dictionary<string, string[]> tTalkingDic = JsonMapper.ToObject<Dictionary<string, string[]>>(tTextAsset.text);
		// The object's name, such as "Tutorial05", selects this tutorial's lines from the shared
		// JSON; a missing key throws.
		string[] tNpcTalking = tTalkingDic[name];
		_npcTalkingQueue = new Queue<string>(tNpcTalking);

		tTextAsset = AssetsManager.instance.GetAsset<TextAsset>("Tutorial/" + name);
		_hintDictionary = JsonMapper.ToObject<Dictionary<string, string>>(tTextAsset.text);

		// Must come before the first sample, which looks events up in _aniEvents.
		initEvents();
		StartCoroutine(GotoAndSample(_startFrame));
	}

	void initEvents() {
		AnimationEvent[] tEvents = _frameAni.clip.events;
		AnimationEvent tEvent = null;
		List<AnimationEvent> tEventList = null;
		int tFrame = 1;
		int iLen = tEvents.Length;
		for (int i = 0; i < iLen; i++) {
			tEvent = tEvents[i];
			// Event times are cut down to whole numbers and used as frame numbers, so events at
			// 3.0 and 3.7 both fire on frame 3.
			tFrame = (int)tEvent.time;
			if (_aniEvents.ContainsKey(tFrame)) {
				tEventList = _aniEvents[tFrame];
			}
			else {
				tEventList = new List<AnimationEvent>();
				_aniEvents.Add(tFrame, tEventList);
			}
			tEventList.Add(tEvent);
		}
	}

	IEnumerator GotoAndSample(int frame) {
		AnimationState tAnimState = _frameAni[name];
		// A frame number past the clip's length ends the whole tutorial, so nothing is sampled or
		// fired.
		if (frame > tAnimState.length) {
			TutorialManager.instance.TutorialEnd();
			yield break;
		}
		_currentFrame = frame;
		tAnimState.time = frame;
		tAnimState.weight = 1.0f;
		tAnimState.enabled = true;
		_frameAni.Sample();
		yield return new WaitForEndOfFrame();
		// The state is switched off again after the sample, so the animation holds this frame and
		// does not play on.
		tAnimState.enabled = false;
		List<AnimationEvent> tEvents = null;
		if (_aniEvents.ContainsKey(frame)) {
			tEvents = _aniEvents[frame];
		}
		AnimationEvent tEvent = null;
		int iLen = tEvents == null ? 0 : tEvents.Count;
		for (int i = 0; i < iLen; i++) {
			tEvent = tEvents[i];
			// Each event handler is called on this object with its string parameter, for example
			// NpcTalking or SetHintBtnInfo.
			SendMessage(tEvent.functionName, tEvent.stringParameter);
		}
	}

	public void NextFrame() {
		StartCoroutine(GotoAndSample(_currentFrame + 1));
	}

	public void NpcTalking() {
		// Ignored while a line is still typing or waiting for a tap, and when the queue is empty.
		if (_talkingStatus != 0 || _npcTalkingQueue.Count <= 0)
			return;
		_lbNpcTalk.text = _npcTalkingQueue.Dequeue();
		_typewritter.charsPerSecond = 15;
		if (_typewritter.enabled)
			_typewritter.ResetToBeginning();
		EventDelegate tEvent = new EventDelegate(this, "NpcTalkEnd");
		tEvent.oneShot = true;
		// The one-shot delegate calls NpcTalkEnd with stop false when typing finishes by itself.
		_typewritter.onFinished.Add(tEvent);
		_talkingStatus = 1;
	}

	public void NpcTalkEnd(bool stop = false) {
		if (_talkingStatus != 1)
			return;
		// The status is set before Finish, so if Finish raises onFinished, the guard above turns
		// that second call into a no-op.
		_talkingStatus = 2;
		if (stop)
			_typewritter.Finish();
	}

	void TalkEndProc() {
		_talkingStatus = 0;
		string[] tTalkArray = _npcTalkingQueue.ToArray();
		bool stop = false;
		// Looks at the head of the queue without removing it. With ["[Stop]","B"], the marker is
		// removed and the frame advances, and "B" waits for a later NpcTalking event.
		if (tTalkArray.Length > 0 && tTalkArray[0] == "[Stop]")
		{
			stop = true;
			_npcTalkingQueue.Dequeue();
		}
		if (_npcTalkingQueue.Count > 0 && !stop)
			NpcTalking();
		else
			NextFrame();
	}

	void Update() {
		if (Input.GetMouseButtonUp(0)) {
			// The first tap skips the typing; a second tap moves on. Taps while idle do nothing.
			if (_talkingStatus == 1) {
				NpcTalkEnd(true);
			}
			else if (_talkingStatus == 2) {
				TalkEndProc();
			}
		}
	}

	[SerializeField] UIWidget _hintBtnWidget = null;
	private class HintButtonParam {
		public string uiController = string.Empty;
		public string btnName = string.Empty;
	}
	[SerializeField] Animation _frameAni = null;
	public IEnumerator SetHintBtnInfo(string json) {
		HintButtonParam param = JsonMapper.ToObject<HintButtonParam>(json);
		yield return new WaitForEndOfFrame();
		// The name is parsed without regard to case; a name that matches no Enum_UI value throws.
		Enum_UI uiKey = (Enum_UI)Enum.Parse(typeof(Enum_UI), param.uiController, true);
		UIFrameWork.UIController ui = UIManager.instance.GetUI(uiKey);
		if (!ui)
			yield break;
		Transform btn = ui.transform.FindChild(param.btnName);
		UIButtonScale btnScale = _hintBtnWidget.GetComponent<UIButtonScale>();
		btnScale.tweenTarget = btn.transform;

		// Hint text is keyed by the current frame number as a string, such as "4".
		if (_hintDictionary.ContainsKey(_currentFrame.ToString())) {
			_lbHintBtnText.text = _hintDictionary[_currentFrame.ToString()];
		}
		else
			_lbHintBtnText.text = string.Empty;
	}

	public void SetHintText() {
		// There must be an entry for the current frame, or the lookup throws KeyNotFoundException.
		_lbHintText.text = _hintDictionary[_currentFrame.ToString()];
	}

	public void OnHintBtnClick() {
		UIButtonScale tScaler = _hintBtnWidget.GetComponent<UIButtonScale>();
		UIButton.current = null;
		_hintBtnWidget.GetComponent<AnimatedAlpha>().alpha = 0f;
		// Forwards the click to the button chosen in SetHintBtnInfo, so that call must come first.
		tScaler.tweenTarget.SendMessage("OnClick");
	}
}
