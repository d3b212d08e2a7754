/*
 * Fires one to three ice spears from a finished charge, spaced half a second apart. The first
 * spear leaves on entry, and the charge passed in by ChargeIceSpear2 sets how many follow; the
 * third carries a two-second freeze. On the authority, each Fire launches the shared ice-bomb
 * projectile clone and removes one of the spear effects the charge left at the muzzle, so the
 * visible spears count down as they are thrown. The state returns to main once its animation time
 * has run and every spear is out.
 */
namespace IceSpear2.IceSpear2States
{
    using EntityStates;
    using RoR2;
    using RoR2.Projectile;
    using RoR2.Skills;
    using UnityEngine;

    public class ThrowIceSpear2 : BaseSkillState
    {
        public float charge;
        private float duration;
        private float baseDuration = 0.5f;
        /// <summary>
        /// Spacing between spears; unlike duration it is not scaled by attack speed.
        /// </summary>
        private float fireDelay = 0.5f;
        private GameObject mageIceBombClone;
        private float fireTimer;
        /// <summary>
        /// Counts spears already fired; the first is counted in OnEnter.
        /// </summary>
        private int spearCount;
        /// <summary>
        /// Raised in OnEnter: a charge above 0.5 adds one and a charge above 0.98 adds another, so
        /// a full charge gives 3.
        /// </summary>
        private int spearCountMax = 1;
        private GameObject muzzleflashEffectPrefab = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/MuzzleflashMageIceLarge");
        /// <summary>
        /// Per-spear multiplier on damageStat: 10 damage gives 85 per spear.
        /// </summary>
        public static float damageCoefficient = 8.5f;
        /// <summary>
        /// Set by ChargeIceSpear2 when it builds this state: the effects of the charge that just
        /// ended.
        /// </summary>
        public GameObject chargeEffectInstance;
        public GameObject chargeEffectInstance1;
        public GameObject chargeEffectInstance2;
        private DamageType damageType = DamageType.Generic;

        public override void OnEnter()
        {
            base.OnEnter();
            this.mageIceBombClone = Artificer2.Artificer2.mageIceBombClone;
            this.fireTimer = this.fireDelay;
            this.duration = this.baseDuration / this.attackSpeedStat;
            base.characterBody.SetSpreadBloom(ChargeIceSpear2.setBloomRadius / 5, false);
            base.PlayAnimation("Gesture, Additive", "FireNovaBomb", "FireNovaBomb.playbackRate", this.duration);
            if (muzzleflashEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(muzzleflashEffectPrefab, base.gameObject, "MuzzleLeft", false); //MuzzleLeft, MuzzleCenter, MuzzleRight
                EffectManager.SimpleMuzzleFlash(muzzleflashEffectPrefab, base.gameObject, "MuzzleRight", false);
            }
            // The first spear leaves at once, so spearCount is 1 before FixedUpdate runs and only
            // the remaining spears wait on the timer.
            Fire();
            spearCount++;
            if (charge > 0.5f)
            {
                this.spearCountMax++;
            }
            if (charge > 0.98f)
            {
                this.spearCountMax++;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority)
            {
                // Only the authority counts down, matching Fire, which launches and removes
                // effects only there.
                this.fireTimer -= Time.fixedDeltaTime;
                if (this.fireTimer <= 0f && this.spearCount < spearCountMax)
                {
                    // spearCount is 2 only just before the third spear, so only that spear carries
                    // Freeze2s.
                    if(spearCount == 2)
                    {
                        this.damageType = DamageType.Freeze2s;
                    }
                    Fire();
                    spearCount++;
                    // Adding the delay keeps any overshoot, so the 0.5 s spacing holds even when a
                    // tick passes zero late.
                    this.fireTimer += this.fireDelay;
                }
            }
            // Waits for the last spear, so a three-spear throw lasts about 1 s from entry even
            // when duration is shorter.
            if (base.fixedAge >= this.duration && base.isAuthority && spearCount == spearCountMax)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Effects left by a throw that ends before its last spear (a stun, a freeze, death) go now.
            Destroy(chargeEffectInstance);
            Destroy(chargeEffectInstance1);
            Destroy(chargeEffectInstance2);
            base.OnExit();
        }

        private void Fire()
        {
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                if (mageIceBombClone != null)
                {
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                    {
                        projectilePrefab = mageIceBombClone,
                        position = aimRay.origin,
                        rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                        owner = base.gameObject,
                        damage = damageStat * damageCoefficient,
                        force = 20f,
                        crit = base.RollCrit(),
                        damageColorIndex = DamageColorIndex.Default,
                        damageTypeOverride = damageType,
                    };
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }
                // Removes the first remaining effect, in the order the charge created them, for
                // each spear fired; a spear fired with no effects left removes nothing.
                if(chargeEffectInstance)
                {
                    Destroy(chargeEffectInstance);
                } else if (chargeEffectInstance1)
                {
                    Destroy(chargeEffectInstance1);
                }
                else if (chargeEffectInstance2)
                {
                    Destroy(chargeEffectInstance2);
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
