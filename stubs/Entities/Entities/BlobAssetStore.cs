// Stand-in for Unity.Entities.BlobAssetStore: the store conversion keeps shared blob data in; the stand-in conversion makes none.
using System;

namespace Unity.Entities
{
    public sealed class BlobAssetStore : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
