// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T>: an asset operation, already finished when it is handed out.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        /// <summary>The loaded or instantiated asset; default when the key was not found.</summary>
        public TObject Result { get; }

        /// <summary>Blocks until the operation is done (it already is) and gives its result.</summary>
        public TObject WaitForCompletion() => Result;
    }
}
