/*
 * Holds one untyped key and value pair, both null until set.
 */
namespace ValriRex.Common
{
	public class KeyValue
	{
		public object Key { get; set; }
		public object Value { get; set; }

		public KeyValue()
		{

		}
	}
}
