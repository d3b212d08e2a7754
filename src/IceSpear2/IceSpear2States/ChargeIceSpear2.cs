/*
 * Holds a spear charge and passes it to ThrowIceSpear2. On entry it clones the vanilla ice-bomb
 * charge effect into a static field shared through Artificer2, if that field is empty, and shows
 * one spear effect at MuzzleCenter. As the charge fraction passes 0.5 and 0.99 it adds a second
 * and a third spear. Each tick it points every spear along the aim ray and narrows the spread
 * bloom as spears are added. On release the authority builds the throw state with the charge and
 * the live spears.
 */
namespace IceSpear2.IceSpear2States
{
    using EntityStates;
    using R2API;
    using RoR2;
    using RoR2.Projectile;
    using RoR2.Skills;
    using UnityEngine;

    public class ChargeIceSpear2 : BaseSkillState
    {
        private float duration;
        private float charge;
        private Animator animator;
        private ChildLocator childLocator;
        public GameObject chargeEffectInstance;
        public GameObject chargeEffectInstance1;
        public GameObject chargeEffectInstance2;
        private GameObject defaultCrosshairPrefab;
        public float baseDuration = 1.5f;
        private float minChargeDuration = 0.5f;
        private string chargeSoundString = "Play_mage_m2_iceSpear_charge";
        private uint loopSoundInstanceId;
        public static float setBloomRadius = 0.5f;
        /// <summary>
        /// Set only on the pass that creates the shared clone, and read by every spear spawn in
        /// this class; while it is null no spear effect is created.
        /// </summary>
        private static GameObject mageIceSpearEffectClone;
        /// <summary>
        /// Vanilla state built to read its chargeEffectPrefab when the shared clone is made.
        /// </summary>
        private EntityStates.Mage.Weapon.ChargeIcebomb state;
        public override void OnEnter()
        {
            // The clone is made only while the shared field is empty, so later charges skip the
            // PrefabAPI copy.
            if (!Artificer2.Artificer2.mageIceBombEffectClone)
            {
                state = EntityState.Instantiate(typeof(EntityStates.Mage.Weapon.ChargeIcebomb)) as EntityStates.Mage.Weapon.ChargeIcebomb;
                Artificer2.Artificer2.mageIceBombEffectClone = PrefabAPI.InstantiateClone(state.chargeEffectPrefab, "mageIceSpearEffectClone");
                mageIceSpearEffectClone = Artificer2.Artificer2.mageIceBombEffectClone;
            }

            base.OnEnter();
            // Charge time shrinks with attack speed: a base of 1.5 s at attack speed 1.5 gives 1.0
            // s.
            this.duration = this.baseDuration / this.attackSpeedStat;
            this.animator = base.GetModelAnimator();
            childLocator = GetModelChildLocator();
            if (childLocator)
            {
                var muzzle = childLocator.FindChild("MuzzleCenter");
                if (muzzle && mageIceSpearEffectClone)
                {
                    chargeEffectInstance = Object.Instantiate(mageIceSpearEffectClone, muzzle.position, muzzle.rotation);
                    chargeEffectInstance.transform.parent = muzzle;
                    // The first spear sits 1.5 units along the muzzle's local right; the other two
                    // sit 1.15 right and 0.7 above or below it, forming a fan.
                    chargeEffectInstance.transform.localPosition += Vector3.right * 1.5f;
                }
            }
            base.PlayAnimation("Gesture, Additive", "ChargeNovaBomb", "ChargeNovaBomb.playbackRate", this.duration);
            this.loopSoundInstanceId = Util.PlayScaledSound(this.chargeSoundString, base.gameObject, this.attackSpeedStat);
            this.defaultCrosshairPrefab = base.characterBody.crosshairPrefab;
            // Aim mode runs 2 s past the charge time, so it also covers the throw that follows.
            base.StartAimMode(this.duration + 2f, false);
        }

        /// <summary>
        /// Spear effects handed to ThrowIceSpear2 stay in place; it removes one per spear fired.
        /// Any others (an interrupted charge, or a client that does not throw) go with the charge.
        /// </summary>
        public override void OnExit()
        {
            AkSoundEngine.StopPlayingID(this.loopSoundInstanceId);
            Destroy(chargeEffectInstance);
            Destroy(chargeEffectInstance1);
            Destroy(chargeEffectInstance2);
            base.OnExit();
        }

        private float CalcCharge()
        {
            // Fraction of the charge time elapsed, held to 0..1: 0.75 s into a 1.5 s charge gives
            // 0.5.
            return Mathf.Clamp01(base.fixedAge / this.duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Ray aimRay = base.GetAimRay();

            // Bloom follows how many spears are shown: one gives 0.5, two give 0.25 and three give
            // 0.1.
            if (chargeEffectInstance)
            {
                chargeEffectInstance.transform.forward = aimRay.direction;
                if(!chargeEffectInstance1 && !chargeEffectInstance2) 
                {
                    base.characterBody.SetSpreadBloom(setBloomRadius, false);
                }
            }
            if (chargeEffectInstance1)
            {
                chargeEffectInstance1.transform.forward = aimRay.direction;
                if (!chargeEffectInstance2)
                {
                    base.characterBody.SetSpreadBloom(setBloomRadius / 2, false);
                }
            }
            if (chargeEffectInstance2)
            {
                chargeEffectInstance2.transform.forward = aimRay.direction;
                base.characterBody.SetSpreadBloom(setBloomRadius / 5, false);
            }
            // charge still holds the previous tick's value here, because it is recomputed only
            // below, so each extra spear appears one tick after its threshold is crossed.
            if(charge >= 0.5f && !chargeEffectInstance1)
            {
                var muzzle = childLocator.FindChild("MuzzleCenter");
                if (muzzle && mageIceSpearEffectClone)
                {
                    chargeEffectInstance1 = Object.Instantiate(mageIceSpearEffectClone, muzzle.position, muzzle.rotation);
                    chargeEffectInstance1.transform.parent = muzzle;
                    chargeEffectInstance1.transform.localPosition += Vector3.up * 0.7f;
                    chargeEffectInstance1.transform.localPosition += Vector3.right * 1.15f;
                }
            }
            // A threshold of 1 would never be met here, since charge first reaches 1 on the tick
            // the authority releases, and that happens after this check.
            if (charge >= 0.99f && !chargeEffectInstance2)
            {
                var muzzle = childLocator.FindChild("MuzzleCenter");
                if (muzzle && mageIceSpearEffectClone)
                {
                    chargeEffectInstance2 = Object.Instantiate(mageIceSpearEffectClone, muzzle.position, muzzle.rotation);
                    chargeEffectInstance2.transform.parent = muzzle;
                    chargeEffectInstance2.transform.localPosition += Vector3.down * 0.7f;
                    chargeEffectInstance2.transform.localPosition += Vector3.right * 1.15f;
                }
            }

            this.charge = this.CalcCharge();
            // Release needs the key up after at least 0.5 s, or the full charge time; if attack
            // speed pushes the charge time below 0.5 s, the charge ends at that time whether or
            // not the key is held.
            if (base.isAuthority && ((!base.IsKeyDownAuthority() && base.fixedAge >= this.minChargeDuration) || base.fixedAge >= this.duration))
            {
                // The charge and this character's spear effects are handed to the throw state.
                ThrowIceSpear2 throwIceSpear2 = new ThrowIceSpear2 { charge = this.charge, chargeEffectInstance = chargeEffectInstance, chargeEffectInstance1 = chargeEffectInstance1, chargeEffectInstance2 = chargeEffectInstance2 };
                chargeEffectInstance = chargeEffectInstance1 = chargeEffectInstance2 = null;
                this.outer.SetNextState(throwIceSpear2);
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only states of PrioritySkill or higher can interrupt the charge.
            return InterruptPriority.PrioritySkill;
        }
    }
}
