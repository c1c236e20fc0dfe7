// Stands in for Kogarasi's Kogarasi.WebView.WebViewBehavior: a native web view overlay; here it holds the address and visibility and reports each load to its callback.
using UnityEngine;

namespace Kogarasi.WebView
{
	public class WebViewBehavior : MonoBehaviour
	{
		private IWebViewCallback _callback;
		private string _url;
		private bool _visibility;

		public string url
		{
			get { return _url; }
		}

		public bool visibility
		{
			get { return _visibility; }
		}

		public void setCallback(IWebViewCallback callback)
		{
			_callback = callback;
		}

		// The load is reported on the next frame (start, then finish; fail for an address that is not http or https), to the callback set by then.
		public void LoadURL(string url)
		{
			_url = url;
			Engine.Post(() =>
			{
				if (this == null || _callback == null) return;
				_callback.onLoadStart(url);
				if (url != null && (url.StartsWith("http://") || url.StartsWith("https://")))
				{
					_callback.onLoadFinish(url);
				}
				else
				{
					_callback.onLoadFail(url);
				}
			});
		}

		// No overlay is drawn, so its margins do not matter.
		public void SetMargins(int left, int top, int right, int bottom)
		{
		}

		public void SetVisibility(bool state)
		{
			_visibility = state;
		}
	}
}
