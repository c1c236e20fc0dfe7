// Stands in for the SimpleJson namespace that ships with Photon: a file names it in a using directive and uses none of its types.
namespace SimpleJson
{
	internal static class SimpleJsonNamespace
	{
	}
}
