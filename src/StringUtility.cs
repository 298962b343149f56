/*
 * Static text helpers that join a rank number to a localized ordinal suffix and show a TimeSpan as
 * its two largest units.
 */
using UnityEngine;
using System;

public class StringUtility : MonoBehaviour
{
	
	public StringUtility ()
	{
	}

	/// <summary>
	/// Ranks 1 to 3 get their own suffix key, and every other value, including 0 and negatives,
	/// uses ID_POS_OTHER; rank 2 gives "2" followed by the ID_POS_SECOND text.
	/// </summary>
	public static string GetLocalizedRank(int rank)
	{
		switch (rank)
		{
		case 1:
			return string.Format("{0}{1}", rank, SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POS_FIRST"));
			
		case 2:
			return string.Format("{0}{1}", rank, SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POS_SECOND"));
			
		case 3:
			return string.Format("{0}{1}", rank, SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POS_THIRD"));
		default:
			return string.Format("{0}{1}", rank, SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POS_OTHER"));
		}
	}

    /// <summary>
    /// For example, 1 day 3 hours gives "01d 03h" and 45 minutes 7 seconds gives "45m 07s". D2 pads
    /// to two digits but never cuts, so 120 days gives "120d".
    /// </summary>
    public static string ConvertTime(TimeSpan t)
    {
        string s = string.Empty;

        if (t.Days > 0)
        {
            s = string.Format("{0:D2}d {1:D2}h", t.Days, t.Hours);
        }
        else if (t.Hours > 0)
        {
            s = string.Format("{0:D2}h {1:D2}m", t.Hours, t.Minutes);
        }
        else
        {
            s = string.Format("{0:D2}m {1:D2}s", t.Minutes, t.Seconds);
        }

        return s;
    }
		
}
