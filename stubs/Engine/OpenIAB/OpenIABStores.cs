// Stands in for OpenIAB's platform classes OnePF.OpenIAB_Android and OnePF.OpenIAB_iOS (only their store-name constants are used).
namespace OnePF
{
	public class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
	}

	public class OpenIAB_iOS
	{
		public const string STORE = "appstore";
	}
}
