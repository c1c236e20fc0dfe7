// Stands in for Kogarasi's Kogarasi.WebView.IWebViewCallback: what a web view reports about loading a page.
namespace Kogarasi.WebView
{
	public interface IWebViewCallback
	{
		void onLoadStart(string url);
		void onLoadFinish(string url);
		void onLoadFail(string url);
	}
}
