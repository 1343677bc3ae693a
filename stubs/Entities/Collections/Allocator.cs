// Stand-in for Unity.Collections.Allocator: the lifetime a native container is made for; the managed stand-ins ignore it.
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        TempJob = 3
    }
}
