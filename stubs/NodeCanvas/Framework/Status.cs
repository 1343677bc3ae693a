// Stand-in for NodeCanvas.Framework.Status: the result of ticking a node or a task.
namespace NodeCanvas.Framework
{
    public enum Status
    {
        Failure = 0,
        Success = 1,
        Running = 2,
        Resting = 3
    }
}
