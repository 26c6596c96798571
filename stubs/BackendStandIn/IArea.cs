// Stand-in for the REST backend: one service area (a group of routes). Every non-abstract class
// of this assembly implementing IArea with a parameterless constructor is found by reflection and
// registered when a BackendServer is created; add a file Areas/<Name>Area.cs to add endpoints.
namespace BackendStandIn
{
    public interface IArea
    {
        void Register(BackendServer server);
    }
}
