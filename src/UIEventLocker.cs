/*
 * Keeps the real time of the last accepted click in a static shared by all instances.
 */
using UnityEngine;

public class UIEventLocker : MonoBehaviour 
{

	public static float lastClick=0;

	void OnClick () 
	{
		// Zero means no click has been recorded yet, so the first click is always recorded.
		if(lastClick!=0)
		{
			if ((RealTime.time - lastClick) < 0.5f) 
			{
				// A click within 0.5 seconds returns without updating lastClick, so clicks at 1.0,
				// 1.3 and 1.6 record 1.0 and then 1.6.
				return;
			}
		}

		lastClick = RealTime.time;
	}
}
