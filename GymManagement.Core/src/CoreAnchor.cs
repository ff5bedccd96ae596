/*
 * Declares an empty public class with no members in the core namespace.
 */
namespace GymManagement.Core
{
    public class CoreAnchor
    {

    }
}
