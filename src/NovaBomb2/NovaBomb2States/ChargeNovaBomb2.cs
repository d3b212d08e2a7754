/*
 * Charges a lightning bomb while zapping nearby enemies, then passes the charge to ThrowNovaBomb2.
 * On entry it clones the vanilla nova-bomb charge effect into a static field shared through
 * Artificer2, if that field is empty, and parents an instance to MuzzleBetween. Each fixed tick
 * the server may send a single-target lightning orb at a nearby enemy, skipping enemies struck too
 * recently, as recorded in prevTargets. Update widens the spread bloom as the charge grows. The
 * charge effect is destroyed on exit rather than passed on.
 */
namespace NovaBomb2.NovaBomb2States
{
    using EntityStates;
    using R2API;
    using RoR2;
    using RoR2.Orbs;
    using RoR2.Skills;
    using UnityEngine;
    using UnityEngine.Networking;
    using System.Collections.Generic;

    internal class ChargeNovaBomb2 : BaseSkillState
    { 
        /// <summary>
        /// Vanilla state built to read its chargeEffectPrefab when the shared clone is made.
        /// </summary>
        private EntityStates.Mage.Weapon.ChargeNovabomb state;
        /// <summary>
        /// Set only on the pass that creates the shared clone; no charge effect is spawned while it
        /// is null.
        /// </summary>
        private static GameObject mageLightningBombEffectClone;
        private float duration;
        private float charge;
        private Animator animator;
        private ChildLocator childLocator;
        public GameObject chargeEffectInstance;
        private GameObject defaultCrosshairPrefab;
        private const float baseDuration = 1.5f;
        private const float minChargeDuration = 0.5f;
        private const string chargeSoundString = "Play_mage_m2_charge";
        /// <summary>
        /// Maps each recently struck health component to the charge value at which it may be struck
        /// again.
        /// </summary>
        private Dictionary<HealthComponent, float> prevTargets = new Dictionary<HealthComponent, float>();
        private const float beamStunChance = 20f;
        private uint loopSoundInstanceId;
        private const float minBloomRadius = .1f;
        private const float maxBloomRadius = .5f;
        private const float attackFireCount = 2;
        /// <summary>
        /// Starts at 0, so the first server tick sends an orb at once; it then counts down by the
        /// fixed step.
        /// </summary>
        private float attackTimer;

        /// <summary>
        /// With attackFireCount at 2 this returns 0.5, the part of the charge a struck target must
        /// wait before it can be targeted again.
        /// </summary>
        private float attackFireBreakPoint(float attackFireCount)
        {
            return 1 / attackFireCount;
        }
        public override void OnEnter()
        {
            if (!Artificer2.Artificer2.mageLightningBombEffectClone)
            {
                state = EntityState.Instantiate(typeof(EntityStates.Mage.Weapon.ChargeNovabomb)) as EntityStates.Mage.Weapon.ChargeNovabomb;
                Artificer2.Artificer2.mageLightningBombEffectClone = PrefabAPI.InstantiateClone(state.chargeEffectPrefab, "mageLightningBombEffectClone");
                mageLightningBombEffectClone = Artificer2.Artificer2.mageLightningBombEffectClone;
            }
            base.OnEnter();
            // 1.5 s at attack speed 1, or 0.75 s at attack speed 2.
            this.duration = ChargeNovaBomb2.baseDuration / this.attackSpeedStat;
            this.animator = base.GetModelAnimator();
            childLocator = GetModelChildLocator();
            if (childLocator)
            {
                var muzzle = childLocator.FindChild("MuzzleBetween");
                if (muzzle && mageLightningBombEffectClone)
                {
                    chargeEffectInstance = Object.Instantiate(mageLightningBombEffectClone, muzzle.position, muzzle.rotation);
                    chargeEffectInstance.transform.parent = muzzle;
                }
            }
            base.PlayAnimation("Gesture, Additive", "ChargeNovaBomb", "ChargeNovaBomb.playbackRate", this.duration);
            this.loopSoundInstanceId = Util.PlayScaledSound(ChargeNovaBomb2.chargeSoundString, base.gameObject, this.attackSpeedStat);
            this.defaultCrosshairPrefab = base.characterBody.crosshairPrefab;
            base.StartAimMode(this.duration + 2f, false);
        }

        public override void OnExit()
        {
            AkSoundEngine.StopPlayingID(this.loopSoundInstanceId);
            Destroy(chargeEffectInstance);
            this.prevTargets.Clear();
            base.OnExit();
        }

        private float CalcCharge()
        {
            return Mathf.Clamp01(base.fixedAge / this.duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Computed before the orbs, so their range and the wait values they record use this
            // tick's charge.
            this.charge = this.CalcCharge();
            // Orbs deal damage, so only the server rolls and queues them.
            if (NetworkServer.active)
            {
                addlightningOrb();
            }

            // Release needs the key up after at least 0.5 s, or the full charge time, whichever
            // comes first.
            if (base.isAuthority && ((!base.IsKeyDownAuthority() && base.fixedAge >= ChargeNovaBomb2.minChargeDuration) || base.fixedAge >= this.duration))
            {
                // The charge is handed to the throw state as it is built.
                this.outer.SetNextState(new ThrowNovaBomb2 { charge = this.charge });
                return;
            }
        }

        public override void Update()
        {
            base.Update();
            // Maps charge 0..1 onto bloom 0.1..0.5: half charge gives 0.3.
            base.characterBody.SetSpreadBloom(Util.Remap(this.CalcCharge(), 0f, 1f, ChargeNovaBomb2.minBloomRadius, ChargeNovaBomb2.maxBloomRadius), true);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void addlightningOrb()
        {
            CharacterBody characterBody = base.characterBody;
            GameObject attacker = characterBody.gameObject;
            float damageStat = characterBody.damage;

            // Frees at most one target per tick; the break leaves the loop, since removing from a
            // Dictionary while enumerating it would break the enumeration. A target struck at
            // charge 0.2 is stored as 0.7 and becomes eligible again once charge reaches 0.7,
            // while one struck at 0.6 is stored as 1.1, which charge never reaches.
            foreach (KeyValuePair<HealthComponent, float> prevTarget in prevTargets)
            {
                if (prevTarget.Key != null)
                {
                    if (charge >= prevTarget.Value && prevTarget.Value < 1.03)
                    {
                        prevTargets.Remove(prevTarget.Key);
                        break;
                    }
                }
            }

            // One orb attempt every 0.15 s of fixed time; adding the interval back keeps leftover
            // time, so the rate holds.
            var fireInterval = 0.15f;

            attackTimer -= Time.fixedDeltaTime;

            childLocator = GetModelChildLocator();
            if (childLocator)
            {
                var muzzle = childLocator.FindChild("MuzzleBetween");

                if (attackTimer <= 0f)
                {
                    attackTimer += fireInterval;
                    // Orbs start half a unit below MuzzleBetween.
                    Vector3 orbOrigin = muzzle.position + Vector3.up * -0.5f;
                    // Set up.
                    LightningOrb lightningOrb = new LightningOrb
                    {
                        bouncedObjects = new List<HealthComponent>(),
                        attacker = attacker,
                        inflictor = attacker,
                        teamIndex = characterBody.teamComponent.teamIndex,
                        damageValue = damageStat * beamDamageCoefficient,
                        isCrit = characterBody.RollCrit(),
                        damageType = Util.CheckRoll(beamStunChance, characterBody.master) ? DamageType.Stun1s : DamageType.Generic,
                        damageColorIndex = DamageColorIndex.Default,
                        origin = orbOrigin,
                        bouncesRemaining = 0,
                        lightningType = LightningOrb.LightningType.Ukulele,
                        procCoefficient = 1,
                        range = 25 + charge * 5,
                    };

                    // Each orb deals body damage times beamDamageCoefficient, stuns for 1 s on a
                    // 20 percent roll and does not bounce. Its range grows from 25 at no charge to
                    // 30 at full charge. The target search starts from the body's position, not
                    // the orb's origin.
                    lightningOrb.target = lightningOrb.PickNextTarget(characterBody.transform.position);
                    HurtBox hurtBox = lightningOrb.target;

                    if (hurtBox)
                    {
                        // Picks again until the target is not waiting out its cooldown; if a pick
                        // finds nobody, this interval sends no orb, because the timer was already
                        // advanced.
                        while (prevTargets.ContainsKey(hurtBox.healthComponent))
                        {
                            lightningOrb.target = lightningOrb.PickNextTarget(characterBody.transform.position);
                            hurtBox = lightningOrb.target;
                            if (!hurtBox) { return; }
                        }

                        if (!prevTargets.ContainsKey(hurtBox.healthComponent))
                        {
                            // The target becomes eligible again half a charge later.
                            prevTargets.Add(hurtBox.healthComponent, charge + attackFireBreakPoint(attackFireCount));
                        }

                        OrbManager.instance.AddOrb(lightningOrb);
                    }
                }
            }
        }

        /// <summary>
        /// Read each time an orb is built, so a change applies to the next orb sent; 2 means each
        /// orb deals twice the body's damage.
        /// </summary>
        public static float beamDamageCoefficient = 2f;
    }
}
