/*
 * Pairs a key code with a name; ToString returns the name.
 */
namespace ValriRex.Common
{
	public class SearchKeycode
	{
		public KeyCode Key { get; set; }
		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

}
