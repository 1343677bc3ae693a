// Stand-in for the namespace of the run-record server's client package (BackendService), which two game files import; the client itself is NORDEVEX.BackendService.
namespace BackendService
{
}
