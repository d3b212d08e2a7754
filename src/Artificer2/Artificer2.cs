/*
 * Changes the game's Mage body when the plugin loads: it speeds up three bolt projectiles, scales
 * the flamethrower's range with attack speed, adds a short steerable dash each time the jetpack
 * state is entered, and appends two new secondary-skill variants built from cloned projectiles.
 * The hooks share per-body state: the flamethrower hooks keep a set of bodies that are flaming,
 * and the jetpack hook reads that set. The jetpack entry hook writes a timer and a move-speed
 * snapshot, and the per-tick body hook reads them. Awake sets all of this up once, and the hooks
 * then run for the rest of the session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using EntityStates;
using UnityEngine.Networking;
using RoR2.Projectile;
using BepInEx;
using EntityStates.Mage.Weapon;
using On;

namespace Artificer2
{
    /// <summary>
    /// R2API is a hard dependency, and the submodule list must name every R2API module whose calls
    /// appear below, such as PrefabAPI, LoadoutAPI, BuffAPI and LanguageAPI.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.prirovio.Artificer2", "Artificer2", "1.0.1")]

    [R2APISubmoduleDependency(nameof(PrefabAPI),
                              nameof(SurvivorAPI),
                              nameof(LoadoutAPI),
                              nameof(BuffAPI),
                              nameof(LanguageAPI),
                              nameof(SoundAPI),
                              nameof(EffectAPI)
                              )]
    public class Artificer2 : BaseUnityPlugin
    {
        /// <summary>
        /// One speed is written onto three base projectile prefabs, so every bolt of those kinds
        /// spawned afterwards uses it.
        /// </summary>
        float fireboltVelocity = 120;
        /// <summary>
        /// Holds the bodies that are currently in the flamethrower state: added on entry and
        /// removed on exit. Being a set, a repeated add has no effect.
        /// </summary>
        private HashSet<CharacterBody> flamethrowerOn = new HashSet<CharacterBody>();

        /// <summary>
        /// Both indices stay at their default until registerAirDodgeBuffDebuff assigns them, and
        /// the hooks read these fields when they run.
        /// </summary>
        private BuffIndex airDodgeONBuffIndex;
        private BuffIndex airDodgeCDBuffIndex;

        /// <summary>
        /// The air-control value is fixed here and not read from the motor, so both the jetpack
        /// exit and the end of a dash set it to 0.25.
        /// </summary>
        private float previousAirControl = 0.25f;

        /// <summary>
        /// Move speed captured on every jetpack entry; the dash push scales with this snapshot, not
        /// with the live value.
        /// </summary>
        private Dictionary<CharacterBody, float> moveSpeedStat = new Dictionary<CharacterBody, float>();

        private float airDodgeDuration = 1f;
        private float airDodgeCooldown = 2f;
        /// <summary>
        /// Each dash starts the timer at duration plus cooldown (1 + 2 = 3). While the timer stays
        /// at or above 2, which is the first second, the body is pushed. Once it drops below 2, the
        /// dash ends.
        /// </summary>
        private Dictionary<CharacterBody, float> airDodgeTimer = new Dictionary<CharacterBody, float>();

        public static GameObject airDodgeReadyEffect;

        /// <summary>
        /// Loaded when the class is statically initialized, before Awake runs.
        /// </summary>
        public static GameObject mageMuzzleFlashIce = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/MuzzleflashMageIceLarge");
        public static GameObject mageMuzzleFlashLightning = Resources.Load<GameObject>("prefabs/effects/muzzleflashes/MuzzleflashMageLightningLarge");

        /// <summary>
        /// These are filled by RegisterIceSpear2 and RegisterNovaBomb2, and each projectile clone
        /// is pointed at its own ghost clone.
        /// </summary>
        public static GameObject mageIceBombClone;
        public static GameObject mageIceBombGhostClone;
        public static GameObject mageIceBombEffectClone;

        public static GameObject mageLightningBombClone;
        public static GameObject mageLightningBombGhostClone;
        public static GameObject mageLightningBombEffectClone;

        /// <summary>
        /// NovaBomb2 is appended to the secondary family before IceSpear2, so it comes first of the
        /// two new variants. Both templates, at indices 0 and 1, keep their positions because
        /// appends only go at the end.
        /// </summary>
        public void Awake()
        {
            BuffSkills();
            registerAirDodgeBuffDebuff();
            AirDodge();
            RegisterNovaBomb2();
            RegisterIceSpear2();
        }

        private void BuffSkills()
        {
            // Writing to prefabs loaded from Resources changes every later spawn of these
            // projectiles, not only new skills.
            ProjectileSimple fireboltBasic = Resources.Load<GameObject>("prefabs/projectiles/MageFireboltBasic").GetComponent<ProjectileSimple>();
            ProjectileSimple firebolt = Resources.Load<GameObject>("prefabs/projectiles/MageFirebolt").GetComponent<ProjectileSimple>();
            ProjectileSimple lightningboltBasic = Resources.Load<GameObject>("prefabs/projectiles/MageLightningboltBasic").GetComponent<ProjectileSimple>();

            fireboltBasic.velocity = fireboltVelocity;
            firebolt.velocity = fireboltVelocity;
            lightningboltBasic.velocity = fireboltVelocity;

            // The range is adjusted before orig runs, so the base entry logic already sees the new
            // value. The base is 30, multiplied by 1.2 for every 0.15 of attack speed above 1, and
            // capped at 80.
            On.EntityStates.Mage.Weapon.Flamethrower.OnEnter += (orig, self) =>
            {
                CharacterBody characterBody = self.outer.commonComponents.characterBody;
                self.maxDistance = 30f;
                flamethrowerOn.Add(characterBody);
                float maxModifiedDistance = 80f;
                float attackSpeedStep = 0.15f;
                // Example: attack speed 1.3 gives 2 steps and 30 × 1.44 = 43.2. Attack speed 0.85
                // gives -1 step, about 25. The cap of 80 is reached near attack speed 1.81.
                float attackSpeedSteps = (characterBody.attackSpeed - 1f) / attackSpeedStep;
                self.maxDistance = Convert.ToSingle(self.maxDistance * Math.Pow(1.2f, attackSpeedSteps));
                if (self.maxDistance > maxModifiedDistance)
                {
                    self.maxDistance = maxModifiedDistance;
                }
                // Width and height use the class-wide radius, and length grows with range: 30
                // gives a z scale of 1.5 and 80 gives 4.
                self.flamethrowerEffectPrefab.transform.localScale = new Vector3(Flamethrower.radius, Flamethrower.radius, self.maxDistance * 0.05f);

                orig(self);
            };

            On.EntityStates.Mage.Weapon.Flamethrower.OnExit += (orig, self) =>
            {
                // The body is removed only after the base exit has run, so it counts as flaming
                // for the whole of the exit.
                orig(self);
                flamethrowerOn.Remove(self.outer.commonComponents.characterBody);
            };
        }

        private void AirDodge()
        {
            if (!airDodgeReadyEffect)
            {
                airDodgeReadyEffect = Resources.Load<GameObject>("prefabs/effects/impacteffects/HealthOrbFlash");
            }

            // Move speed is snapshotted on every jetpack entry, but a dash starts only when the
            // body has neither the active buff nor the cooldown debuff.
            On.EntityStates.Mage.JetpackOn.OnEnter += (orig, self) =>
            {
                CharacterBody characterBody = self.outer.commonComponents.characterBody;
                moveSpeedStat[characterBody] = characterBody.moveSpeed;


                if (!(characterBody.HasBuff(airDodgeONBuffIndex) || characterBody.HasBuff(airDodgeCDBuffIndex)))
                {

                    characterBody.AddBuff(airDodgeONBuffIndex);

                    // Air control 1 gives full steering during the dash. It is put back to 0.25
                    // when the dash ends or the jetpack exits.
                    characterBody.GetComponent<CharacterMotor>().airControl = 1;
                    airDodgeTimer[characterBody] = airDodgeDuration + airDodgeCooldown;
                }

                orig(self);
                // After the base entry, sprint is forced on unless the fourth skill input is held,
                // the body is flaming, or it is already sprinting.
                if (!self.outer.commonComponents.characterBody.inputBank.skill4.down && !flamethrowerOn.Contains(self.outer.commonComponents.characterBody) && !self.outer.commonComponents.characterBody.isSprinting)
                {
                    self.outer.commonComponents.characterBody.isSprinting = true;
                }
            };

            On.EntityStates.Mage.JetpackOn.OnExit += (orig, self) =>
            {
                // Air control is restored before the base exit runs, whether or not a dash took
                // place.
                self.outer.commonComponents.characterBody.GetComponent<CharacterMotor>().airControl = previousAirControl;
                orig(self);
            };

            // This hook runs for every body, but only bodies carrying the dash buff do any work.
            // The timer and the speed are kept per body.
            On.RoR2.CharacterBody.FixedUpdate += (orig, self) =>
            {
                if (self.HasBuff(airDodgeONBuffIndex))
                {
                    // The countdown advances one fixed physics step per tick, but only while the
                    // active buff is present.
                    airDodgeTimer[self] -= Time.fixedDeltaTime;

                    // A body without an input bank still counts down but is never pushed and never
                    // leaves the dash, because the buff is removed only in the branch below.
                    if (self.inputBank)
                    {
                        Vector3 dodgeDirection = self.inputBank.moveVector;
                        if (airDodgeTimer[self] >= airDodgeCooldown)
                        {
                            // The factor (timer − 2) / 1 falls from 1 to 0 over the dash, so the
                            // push tapers linearly from three times the move speed. Example: speed
                            // 7 with the timer at 2.5 gives 3 × 0.5 × 7 = 10.5 per second along
                            // the input direction. With no input held, the body gets no push.
                            self.GetComponent<CharacterMotor>().rootMotion += 3f * ((airDodgeTimer[self] - airDodgeCooldown) / airDodgeDuration) * dodgeDirection * moveSpeedStat[self] * Time.fixedDeltaTime;
                        }
                        else
                        {
                            if (self.HasBuff(airDodgeONBuffIndex))
                            {
                                // Removing the active buff stops this hook from touching the body
                                // on later ticks, so the cooldown branch runs on a single tick.
                                self.RemoveBuff(airDodgeONBuffIndex);
                                if (self.characterMotor.airControl != previousAirControl)
                                {
                                    self.characterMotor.airControl = previousAirControl;
                                }
                            }
                            if (!self.HasBuff(airDodgeCDBuffIndex))
                            {
                                // The cooldown debuff lasts airDodgeCooldown. That debuff, not the
                                // timer, is what blocks the next dash.
                                self.AddTimedBuff(airDodgeCDBuffIndex, airDodgeCooldown);
                            }
                        }
                    }
                }

                // The base update runs for every body, whether or not it has the buff.
                orig(self);
            };

        }
        

        private void registerAirDodgeBuffDebuff()
        {
            // A marker buff with a clear colour; it can't stack, so a repeated add does not pile
            // up.
            BuffDef airDodgeON = new BuffDef
            {
                buffColor = UnityEngine.Color.clear,
                canStack = false,
                iconPath = "",
                isDebuff = false,
                name = "AirDodgeON"
            };

            var airDodgeONCustomBuff = new CustomBuff(airDodgeON);
            // The returned index goes into the field that the hooks compare against.
            airDodgeONBuffIndex = BuffAPI.Add(airDodgeONCustomBuff);

            // The cooldown debuff is shown to the player, using the slow icon tinted white.
            BuffDef airDodgeCD = new BuffDef
            {
                buffColor = Color.white,
                canStack = false,
                iconPath = "textures/bufficons/texBuffSlow50Icon",
                isDebuff = true,
                name = "AirDodgeCD"
            };

            var airDodgeCDCustomBuff = new CustomBuff(airDodgeCD);
            airDodgeCDBuffIndex = BuffAPI.Add(airDodgeCDCustomBuff);
        }

        /// <summary>
        /// Clones the ice bomb projectile and its ghost so the base prefabs keep their values. It
        /// then registers the new entry state and its text, builds a SkillDef copied from secondary
        /// variant 1, and appends it as a new variant.
        /// </summary>
        private void RegisterIceSpear2()
        {
            GameObject mageIceBombProjectile = Resources.Load<GameObject>("prefabs/projectiles/MageIceBombProjectile");
            GameObject mageIceBombProjectileGhost = Resources.Load<GameObject>("prefabs/projectileghosts/MageIceBombGhost");

            mageIceBombClone = PrefabAPI.InstantiateClone(mageIceBombProjectile, "mageIceBombClone");
            mageIceBombGhostClone = PrefabAPI.InstantiateClone(mageIceBombProjectileGhost, "mageIceBombGhostClone");

            mageIceBombClone.GetComponent<ProjectileSimple>().velocity = 150f;
            // Setting the damage type to Generic clears whatever the original projectile carried.
            mageIceBombClone.GetComponent<ProjectileDamage>().damageType = DamageType.Generic;
            // Pointing the clone at the ghost clone means the 0.7 shrink below applies only to
            // these spears.
            mageIceBombClone.GetComponent<ProjectileController>().ghostPrefab = mageIceBombGhostClone;

            // Only width and height shrink; the length stays at 1.
            mageIceBombGhostClone.transform.localScale = new Vector3(0.7f, 0.7f, 1);

            // The charge state type is registered with LoadoutAPI so that the activationState set
            // below refers to a known state.
            LoadoutAPI.AddSkill(typeof(IceSpear2.IceSpear2States.ChargeIceSpear2));
            LanguageAPI.Add("MAGE_SECONDARY_ICESPEAR2_NAME", "IceSpear2");
            LanguageAPI.Add("KEYWORD_FREEZING2", "<style=cKeywordName>Freezing</style><style=cSub>Freeze enemies in place. Frozen enemies are <style=cIsHealth>instantly killed</style> if below <style=cIsHealth>30%</style> health.</style>");
            // P0 formats the coefficient as a whole percentage, and the replacements drop the
            // spaces and group separators some cultures insert. For example, 12 can format as
            // "1,200 %" and becomes "1200%".
            LanguageAPI.Add("MAGE_SECONDARY_ICESPEAR2_DESCRIPTION", $"Charge up to <style=cIsDamage>3</style> Ice Spears, each dealing <style=cIsDamage>{IceSpear2.IceSpear2States.ThrowIceSpear2.damageCoefficient.ToString("P0").Replace(" ", "").Replace(",", "")} damage</style>." +
                $" Third spear is <style=cIsUtility>Freezing</style>.");

            GameObject mageBodyPrefab = Resources.Load<GameObject>("prefabs/characterbodies/MageBody");
            SkillLocator skillLocator = mageBodyPrefab.GetComponent<SkillLocator>();

            RoR2.Skills.SkillFamily skillFamily_Secondary = skillLocator.secondary.skillFamily;
            // Variant 1 serves as the template; RegisterNovaBomb2 has already run, but its append
            // went to the end.
            RoR2.Skills.SkillDef orgSkillDef = skillFamily_Secondary.variants[1].skillDef;

            RoR2.Skills.SkillDef newSkillDef = ScriptableObject.CreateInstance<RoR2.Skills.SkillDef>();
            newSkillDef.keywordTokens = new string[] { "KEYWORD_FREEZING2" };          //Add FREEZING keyword to tooltip
            newSkillDef.activationState = new SerializableEntityStateType(typeof(IceSpear2.IceSpear2States.ChargeIceSpear2));
            newSkillDef.activationStateMachineName = orgSkillDef.activationStateMachineName;
            newSkillDef.baseMaxStock = orgSkillDef.baseMaxStock;
            newSkillDef.baseRechargeInterval = orgSkillDef.baseRechargeInterval;
            newSkillDef.beginSkillCooldownOnSkillEnd = orgSkillDef.beginSkillCooldownOnSkillEnd;
            newSkillDef.canceledFromSprinting = orgSkillDef.canceledFromSprinting;
            newSkillDef.fullRestockOnAssign = orgSkillDef.fullRestockOnAssign;
            newSkillDef.interruptPriority = orgSkillDef.interruptPriority;
            newSkillDef.isBullets = orgSkillDef.isBullets;
            newSkillDef.isCombatSkill = orgSkillDef.isCombatSkill;
            newSkillDef.mustKeyPress = orgSkillDef.mustKeyPress;
            newSkillDef.noSprint = orgSkillDef.noSprint;
            newSkillDef.rechargeStock = orgSkillDef.rechargeStock;
            newSkillDef.requiredStock = orgSkillDef.requiredStock;
            newSkillDef.shootDelay = orgSkillDef.shootDelay;
            // Unlike the other fields, stock use is set to 1 rather than copied.
            newSkillDef.stockToConsume = 1;
            newSkillDef.icon = orgSkillDef.icon;
            newSkillDef.dontAllowPastMaxStocks = orgSkillDef.dontAllowPastMaxStocks;
            newSkillDef.skillDescriptionToken = "MAGE_SECONDARY_ICESPEAR2_DESCRIPTION";
            newSkillDef.skillName = "MAGE_SECONDARY_ICESPEAR2_NAME";
            newSkillDef.skillNameToken = "MAGE_SECONDARY_ICESPEAR2_NAME";

            LoadoutAPI.AddSkillDef(newSkillDef);
            // Array.Resize builds a longer array and assigns it back through ref to the family's
            // field, so the last slot is free for the new variant.
            Array.Resize(ref skillFamily_Secondary.variants, skillFamily_Secondary.variants.Length + 1);

            skillFamily_Secondary.variants[skillFamily_Secondary.variants.Length - 1] = new RoR2.Skills.SkillFamily.Variant
            {
                skillDef = newSkillDef,
                unlockableName = "",
                viewableNode = new ViewablesCatalog.Node(newSkillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Same pattern as RegisterIceSpear2, with variant 0 as the template. The cloned bomb is
        /// given a slower launch, an anti-gravity coefficient of 1, and a proximity beam that fires
        /// at one target within 10 units for 0.1 of the damage.
        /// </summary>
        private void RegisterNovaBomb2()
        {
            GameObject mageLightningBombProjectile = Resources.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile");
            GameObject mageLightningBombProjectileGhost = Resources.Load<GameObject>("prefabs/projectileghosts/MageLightningBombGhost");

            mageLightningBombClone = PrefabAPI.InstantiateClone(mageLightningBombProjectile, "mageLightningBombClone");
            mageLightningBombGhostClone = PrefabAPI.InstantiateClone(mageLightningBombProjectileGhost, "mageLightningBombGhostClone");

            mageLightningBombClone.GetComponent<ProjectileSimple>().velocity = 30f;
            mageLightningBombClone.GetComponent<AntiGravityForce>().antiGravityCoefficient = 1f;
            ProjectileProximityBeamController proxim = mageLightningBombClone.GetComponent<ProjectileProximityBeamController>();
            proxim.damageCoefficient = 0.1f;
            proxim.attackFireCount = 1;
            proxim.attackRange = 10f;
            proxim.listClearInterval = 2f;
            // The clone draws the ghost clone, so the base bomb's visuals are left untouched.
            mageLightningBombClone.GetComponent<ProjectileController>().ghostPrefab = mageLightningBombGhostClone;

            LoadoutAPI.AddSkill(typeof(NovaBomb2.NovaBomb2States.ChargeNovaBomb2));
            LanguageAPI.Add("MAGE_SECONDARY_NOVABOMB2_NAME", "NovaBomb2");
            LanguageAPI.Add("KEYWORD_STUNNING2", "<style=cKeywordName>Stunning</style><style=cSub>Interrupts enemies and briefly stuns them.</style>");
            // The three figures are formatted the same way as the ice spear damage, from the throw
            // state's minimum and maximum coefficients and the charge state's beam coefficient.
            LanguageAPI.Add("MAGE_SECONDARY_NOVABOMB2_DESCRIPTION", $"<style=cIsDamage>Stunning</style>." +
                    $" Charge up a <style=cIsDamage>exploding</style> nano-bomb that deals <style=cIsDamage>{NovaBomb2.NovaBomb2States.ThrowNovaBomb2.minDamageCoefficient.ToString("P0").Replace(" ", "").Replace(",", "")}-{NovaBomb2.NovaBomb2States.ThrowNovaBomb2.maxDamageCoefficient.ToString("P0").Replace(" ", "").Replace(",", "")} damage</style>." +
                    $" Fire lightning for <style=cIsDamage>{NovaBomb2.NovaBomb2States.ChargeNovaBomb2.beamDamageCoefficient.ToString("P0").Replace(" ", "").Replace(",", "")} damage</style> at nearby enemies while charging.");

            GameObject mageBodyPrefab = Resources.Load<GameObject>("prefabs/characterbodies/MageBody");
            SkillLocator skillLocator = mageBodyPrefab.GetComponent<SkillLocator>();

            RoR2.Skills.SkillFamily skillFamily_Secondary = skillLocator.secondary.skillFamily;
            RoR2.Skills.SkillDef orgSkillDef = skillFamily_Secondary.variants[0].skillDef;

            RoR2.Skills.SkillDef newSkillDef = ScriptableObject.CreateInstance<RoR2.Skills.SkillDef>();
            newSkillDef.keywordTokens = new string[] { "KEYWORD_STUNNING2" };          //Add STUN keyword to tooltip
            newSkillDef.activationState = new SerializableEntityStateType(typeof(NovaBomb2.NovaBomb2States.ChargeNovaBomb2));
            newSkillDef.activationStateMachineName = orgSkillDef.activationStateMachineName;
            newSkillDef.baseMaxStock = orgSkillDef.baseMaxStock;
            newSkillDef.baseRechargeInterval = orgSkillDef.baseRechargeInterval;
            newSkillDef.beginSkillCooldownOnSkillEnd = orgSkillDef.beginSkillCooldownOnSkillEnd;
            newSkillDef.canceledFromSprinting = orgSkillDef.canceledFromSprinting;
            newSkillDef.fullRestockOnAssign = orgSkillDef.fullRestockOnAssign;
            newSkillDef.interruptPriority = orgSkillDef.interruptPriority;
            newSkillDef.isBullets = orgSkillDef.isBullets;
            newSkillDef.isCombatSkill = orgSkillDef.isCombatSkill;
            newSkillDef.mustKeyPress = orgSkillDef.mustKeyPress;
            newSkillDef.noSprint = orgSkillDef.noSprint;
            newSkillDef.rechargeStock = orgSkillDef.rechargeStock;
            newSkillDef.requiredStock = orgSkillDef.requiredStock;
            newSkillDef.shootDelay = orgSkillDef.shootDelay;
            newSkillDef.stockToConsume = 1;
            newSkillDef.icon = orgSkillDef.icon;
            newSkillDef.dontAllowPastMaxStocks = orgSkillDef.dontAllowPastMaxStocks;
            newSkillDef.skillDescriptionToken = "MAGE_SECONDARY_NOVABOMB2_DESCRIPTION";
            newSkillDef.skillName = "MAGE_SECONDARY_NOVABOMB2_NAME";
            newSkillDef.skillNameToken = "MAGE_SECONDARY_NOVABOMB2_NAME";

            LoadoutAPI.AddSkillDef(newSkillDef);
            // This appends after IceSpear2 has read index 1, since Awake runs RegisterNovaBomb2
            // first and adds only to the end.
            Array.Resize(ref skillFamily_Secondary.variants, skillFamily_Secondary.variants.Length + 1);

            skillFamily_Secondary.variants[skillFamily_Secondary.variants.Length - 1] = new RoR2.Skills.SkillFamily.Variant
            {
                skillDef = newSkillDef,
                unlockableName = "",
                viewableNode = new ViewablesCatalog.Node(newSkillDef.skillNameToken, false, null)
            };
        }
    }
}
