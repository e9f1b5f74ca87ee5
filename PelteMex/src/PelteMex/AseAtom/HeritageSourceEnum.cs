/*
 * Source choices of default, first, child or student, with Default at 0.
 */
namespace PelteMex.AseAtom
{
	public enum HeritageSourceEnum
	{
		Default,
		First,
		Child,
		Student
	}
}
