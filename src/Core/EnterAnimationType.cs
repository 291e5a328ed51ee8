namespace Valdaro.Core
{
	/// <summary>
	/// What moves a boarding passenger to its seat: the animation data's curve or a tween.
	/// </summary>
	public enum EnterAnimationType
	{
		ControlledByCurve, ControlledByTween
	}
}
