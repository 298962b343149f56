/*
 * Holds a static acceleration check that, as written, always returns false.
 */
namespace Playground.Utils.Time
{
	/// <summary>
	/// Time utils.
	/// </summary>
	public static class TimeUtils
	{
		//---------------------------------------
		#region Legacy Initialization methods

		public static bool CanAccellerate()
		{
			return false;
		}

		#endregion	
	}
}
