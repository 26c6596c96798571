/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
namespace LANTAVO.Desktop.Core.Enums
{
    internal class EnumModule
    {
        public EnumModule()
        {
        }
    }
}
