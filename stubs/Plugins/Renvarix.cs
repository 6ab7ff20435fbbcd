// Stand-in for the Renvarix namespace, which CardRecommendation.cs imports but uses nothing from.
// A namespace only exists once it holds a type, so this internal placeholder is its only content.
namespace Renvarix
{
	internal static class Placeholder
	{
	}
}
