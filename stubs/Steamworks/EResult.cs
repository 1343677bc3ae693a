// Stand-in for Steamworks.EResult (Steamworks.NET): the result of a Steam request.
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1
    }
}
