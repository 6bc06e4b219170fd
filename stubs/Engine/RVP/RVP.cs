// Stand-in for the RVP vehicle asset's namespace: the game imports it but uses none of its types.
namespace RVP
{
	static class RvpNamespacePlaceholder { }
}
