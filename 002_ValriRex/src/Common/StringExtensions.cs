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

		/// <summary>
		/// The path text of a device buffer, UTF-16 or ANSI (see Utils.GetUniversalString).
		/// </summary>
		public static string GetUniversalString(this byte[] buffer)
		{
			return Utils.GetUniversalString(buffer);
		}

		/// <summary>
		/// True when the text matches one of the patterns (see Utils.IsCultureInvariantMatch).
		/// </summary>
		public static bool IsCultureInvariantMatch(this string text, params string[] patterns)
		{
			return Utils.IsCultureInvariantMatch(text, patterns);
		}
	}
}
