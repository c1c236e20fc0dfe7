// Stands in for OpenIAB's OnePF.Options, OptionsVerifyMode and SearchStrategy: the billing set-up that init takes.
using System.Collections.Generic;

namespace OnePF
{
	public enum OptionsVerifyMode
	{
		VERIFY_EVERYTHING,
		SKIP,
		VERIFY_ONLY_KNOWN
	}

	public enum SearchStrategy
	{
		INSTALLER,
		BEST_FIT,
		INSTALLER_THEN_BEST_FIT
	}

	public class Options
	{
		public int discoveryTimeoutMs;
		public bool checkInventory;
		public int checkInventoryTimeoutMs;
		public OptionsVerifyMode verifyMode;
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
		public SearchStrategy storeSearchStrategy;
	}
}
