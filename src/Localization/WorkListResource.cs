/*
 * Declares an empty class with no members, so only its type identity can be used.
 */
namespace Jalrinix.WorkList.Localization;

public class WorkListResource
{
}
