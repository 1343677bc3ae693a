/*
 * Exposes one read-only flag saying whether deferred mode is on.
 */
namespace NORDEVEX
{
    public interface IDeferredRender
    {
        public bool IsDeferredMode { get; }
    }
}
