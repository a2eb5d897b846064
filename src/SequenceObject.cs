/*
 * Common base so that digits and operators can share one sequence array.
 */
namespace Attempt3
{
	public abstract class SequenceObject
	{
		protected SequenceObject()
		{
		}
	}
}
