/*
 * One input digit in a sequence, printed as its number.
 */
namespace Attempt3
{
	public class TokenObject : SequenceObject
	{
		public int Value { get; set; }

		public TokenObject(int value)
		{
			Value = value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
