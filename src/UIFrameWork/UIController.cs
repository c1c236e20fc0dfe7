/*
 * Base of every screen. Open shows the screen and Close hides it; screens override both and call
 * the base. OpenTween opens and then plays the screen's "OpenUI" clip; CloseTween plays the
 * "CloseUI" clip and closes when it ends (at once when the screen has no UIPlayAnimation).
 * visible is true from Open to Close.
 */
using UnityEngine;

namespace UIFrameWork {
	public class UIController : MonoBehaviour {
		const string OPEN_CLIP = "OpenUI";
		const string CLOSE_CLIP = "CloseUI";

		private bool _visible = false;
		public bool visible {
			get { return _visible; }
		}

		private bool _closing = false;

		public virtual void Open(params object[] values) {
			_closing = false;
			NGUITools.SetActiveSelf(gameObject, true);
			_visible = true;
			Debug.Log("Open " + name);
		}

		public virtual void Close() {
			_closing = false;
			_visible = false;
			NGUITools.SetActiveSelf(gameObject, false);
		}

		public void OpenTween(params object[] values) {
			Open(values);
			// An Open override may have refused to open or closed again at once.
			if (!_visible)
				return;
			UIPlayAnimation pa = GetComponent<UIPlayAnimation>();
			if (pa == null)
				return;
			pa.clipName = OPEN_CLIP;
			pa.Play(true, false);
		}

		public void CloseTween() {
			if (!_visible || _closing)
				return;
			UIPlayAnimation pa = GetComponent<UIPlayAnimation>();
			if (pa == null) {
				Close();
				return;
			}
			_closing = true;
			EventDelegate ev = new EventDelegate(OnCloseTweenEnd);
			ev.oneShot = true;
			pa.onFinished.Add(ev);
			pa.clipName = CLOSE_CLIP;
			pa.Play(true, false);
		}

		// Skipped when the screen was opened again while the clip played.
		private void OnCloseTweenEnd() {
			if (!_closing)
				return;
			Close();
		}
	}
}
