/*
 * Names two operation kinds with fixed numeric values: View is 0 and Confirm is 1.
 */
namespace LANTAVO.Desktop.Client.Operation
{
    public enum VersionOperationType
    { 
        View = 0,
        Confirm =1

    }
}
