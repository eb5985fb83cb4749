/*
 * Declares PropertyService in ClsService; the class has no members.
 */
namespace ClsService
{
    public class PropertyService
    {
    }
}
