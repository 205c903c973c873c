/*
 * A routing effect carrying a corner Radius; unlike its sibling effects, it passes no effect name
 * to the base constructor.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Effects
{
	public class RoundedCornersEffect : RoutingEffect
	{
		#region props
		public float Radius { get; set; }
		#endregion

		#region constructor
		public RoundedCornersEffect()
		{
		}
		#endregion
	}
}
