using System.Windows.Forms;

namespace ValriRex.Common
{
	public static class StringExtensions
	{
		/// <summary>
		/// Calling this has no effect on output or the string.
		/// </summary>
		public static void Dump(this string text)
		{
		}
	}
}
