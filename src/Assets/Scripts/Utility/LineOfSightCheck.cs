/*
 * Declares an empty internal class in the utility namespace; it has no members.
 */
namespace Assets.Scripts.Utility
{
    internal class LineOfSightCheck
    {
    }
}
