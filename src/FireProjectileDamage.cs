/// <summary>
/// The fire mask's shots: they hit as a Projectile does. FireMaskAbility times them out sooner.
/// </summary>
public class FireProjectileDamage : Projectile
{
}
