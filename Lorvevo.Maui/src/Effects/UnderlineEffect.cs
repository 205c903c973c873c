/*
 * A routing effect identified as "Lorvevo.Effects.UnderlineEffect", which is the namespace
 * constant joined with the effect's own name.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Effects
{
	public class UnderlineEffect : RoutingEffect
	{
		#region fields
		public const string EffectNamespace = "Lorvevo.Effects";
		#endregion 

		#region constructor
		public UnderlineEffect() : base($"{EffectNamespace}.UnderlineEffect")
		{
		}
		#endregion
	}
}
