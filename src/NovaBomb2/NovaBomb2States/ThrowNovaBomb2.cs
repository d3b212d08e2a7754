/*
 * Fires the charged lightning bomb. On entry, the state reads the charge set on it beforehand,
 * scales the damage between two shared coefficients and, only on the authority, fires one
 * projectile along the aim ray. The animation and muzzle flashes play on every instance.
 * FixedUpdate then holds the state for the base duration divided by attack speed before returning
 * the machine to its main state.
 */
namespace NovaBomb2.NovaBomb2States
{
    using EntityStates;
    using RoR2;
    using RoR2.Projectile;
    using UnityEngine;

    /// <summary>
    /// Fires one lightning bomb on entry, its damage growing with the charge handed over by
    /// ChargeNovaBomb2, then returns to the main state.
    /// </summary>
    public class ThrowNovaBomb2 : BaseSkillState
    {
        /// <summary>
        /// Read only in OnEnter, so it must be set before the machine enters this state. Mathf.Lerp
        /// clamps it, so values below 0 act as 0 and values above 1 act as 1.
        /// </summary>
        public float charge;
        private float duration;
        private float baseDuration = 0.5f;
        /// <summary>
        /// Damage coefficients at no charge and at full charge: 400% to 2000%.
        /// </summary>
        public static float minDamageCoefficient = 4f;
        /// <summary>
        /// Both coefficients are static, so changing either one affects every later throw.
        /// </summary>
        public static float maxDamageCoefficient = 20f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Computed once on entry: at attack speed 2 the throw lasts 0.5 / 2 = 0.25 s, and
            // later changes to attack speed do not alter a running throw.
            this.duration = this.baseDuration / this.attackSpeedStat;
            base.PlayAnimation("Gesture, Additive", "FireNovaBomb", "FireNovaBomb.playbackRate", this.duration);
            // Unity's bool conversion skips both flashes when the effect prefab is null or
            // destroyed.
            if (Artificer2.Artificer2.mageMuzzleFlashLightning)
            {
                EffectManager.SimpleMuzzleFlash(Artificer2.Artificer2.mageMuzzleFlashLightning, base.gameObject, "MuzzleLeft", false);
                EffectManager.SimpleMuzzleFlash(Artificer2.Artificer2.mageMuzzleFlashLightning, base.gameObject, "MuzzleRight", false);
            }
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                // With damageStat 12 and charge 0.5, the coefficient is Lerp(4, 20, 0.5) = 12, so
                // the bomb carries 144 damage. The crit is rolled here once and travels with the
                // projectile.
                FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                {
                    projectilePrefab = Artificer2.Artificer2.mageLightningBombClone,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = base.gameObject,
                    // Charge 0 gives the minimum and charge 1 the maximum coefficient.
                    damage = this.damageStat * Mathf.Lerp(minDamageCoefficient, maxDamageCoefficient, charge),
                    crit = base.RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                };
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While the throw runs, only activations at PrioritySkill or higher may replace it, so
            // a skill at Skill priority must wait until the state returns to main.
            return InterruptPriority.PrioritySkill;
        }
    }
}
