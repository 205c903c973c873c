/*
 * A routing effect resolved under the name "Lorvevo.Effects.NoShadowEffect", built from
 * EffectNamespace.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Effects
{
	public class NoShadowEffect : RoutingEffect
	{
		public const string EffectNamespace = "Lorvevo.Effects";

		public NoShadowEffect() : base($"{EffectNamespace}.NoShadowEffect")
		{
		}
	}
}
