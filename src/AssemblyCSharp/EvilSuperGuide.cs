/*
 * Declares a SuperGuide subclass that adds no members or overrides.
 */
namespace AssemblyCSharp
{
	public class EvilSuperGuide : SuperGuide
	{
	}
}
