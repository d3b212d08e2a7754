// Stand-in for the game's own assemblies (RoR2, EntityStates and the sound engine's API): a plain
// replacement of the members that the plug-in and the example host call. GamePrefabs builds the
// prefabs that the plug-in loads by path. Orbs arrive at once, projectiles are spawned but do not fly,
// and animation, sound, effects and the crosshair are no-ops.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public enum TeamIndex
    {
        Neutral,
        Player,
        Monster
    }

    public enum DamageType
    {
        Generic,
        Stun1s,
        Freeze2s
    }

    public enum DamageColorIndex
    {
        Default
    }

    public class BuffDef
    {
        public string name;
        public Color buffColor;
        public bool canStack;
        public string iconPath;
        public bool isDebuff;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffDefs[(int)buffIndex];

        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)buffDefs.FindIndex(buffDef => buffDef.name == buffName);

        internal static BuffIndex Add(BuffDef buffDef)
        {
            buffDefs.Add(buffDef);
            return (BuffIndex)(buffDefs.Count - 1);
        }
    }

    public static class EntityStateCatalog
    {
        internal static readonly List<Type> stateTypes = new List<Type>();
    }

    public static class SkillCatalog
    {
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "MAGE_SECONDARY_LIGHTNING_NAME", "Charged Nano-Bomb" },
            { "MAGE_SECONDARY_LIGHTNING_DESCRIPTION", "Charge up a lightning bomb and throw it." },
            { "MAGE_SECONDARY_ICE_NAME", "Cast Nano-Spear" },
            { "MAGE_SECONDARY_ICE_DESCRIPTION", "Charge up an ice spear and throw it." }
        };

        public static string GetString(string token) => strings.TryGetValue(token, out string text) ? text : token;

        internal static void Add(string token, string text)
        {
            strings[token] = text;
        }
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null)
            {
            }
        }
    }

    public struct CommonComponentCache
    {
        public CharacterBody characterBody;
    }

    public class CharacterBody : MonoBehaviour
    {
        public float damage;
        public float attackSpeed;
        public float moveSpeed;
        public float crit;
        public bool isSprinting;
        public GameObject crosshairPrefab;
        public CharacterMaster master;
        public List<BuffIndex> activeBuffsList;
        public List<TimedBuff> timedBuffs;

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public InputBankTest inputBank => this.GetComponent<InputBankTest>();

        public CharacterMotor characterMotor => this.GetComponent<CharacterMotor>();

        public TeamComponent teamComponent => this.GetComponent<TeamComponent>();

        private void Awake()
        {
            this.activeBuffsList = new List<BuffIndex>();
            this.timedBuffs = new List<TimedBuff>();
        }

        public bool HasBuff(BuffIndex buffIndex) => this.activeBuffsList.Contains(buffIndex);

        public void AddBuff(BuffIndex buffIndex)
        {
            if (BuffCatalog.GetBuffDef(buffIndex).canStack || !this.HasBuff(buffIndex))
            {
                this.activeBuffsList.Add(buffIndex);
            }
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            this.activeBuffsList.Remove(buffIndex);
        }

        public void AddTimedBuff(BuffIndex buffIndex, float duration)
        {
            this.timedBuffs.Add(new TimedBuff { buffIndex = buffIndex, timer = duration });
            this.AddBuff(buffIndex);
        }

        /// <summary>
        /// The master is ignored here, so the roll is the bare percentage; in the game, CheckRoll
        /// also applies the master's luck.
        /// </summary>
        public bool RollCrit() => Util.CheckRoll(this.crit, this.master);

        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true)
        {
        }

        /// <summary>
        /// The game's own step counts the timed buffs down and removes each when it expires.
        /// </summary>
        private void FixedUpdate()
        {
            On.RoR2.CharacterBody.RunFixedUpdate(this, self =>
            {
                foreach (TimedBuff timedBuff in self.timedBuffs.ToArray())
                {
                    timedBuff.timer -= Time.fixedDeltaTime;
                    if (timedBuff.timer <= 0f)
                    {
                        self.timedBuffs.Remove(timedBuff);
                        self.RemoveBuff(timedBuff.buffIndex);
                    }
                }
            });
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
    }

    public class CharacterMotor : MonoBehaviour
    {
        public float airControl = 0.25f;
        public Vector3 rootMotion;

        private void FixedUpdate()
        {
            // Moves only by rootMotion, with no velocity or gravity, and never reads the input
            // bank; the game's motor moves the body by its velocity.
            this.transform.position += this.rootMotion;
            this.rootMotion = Vector3.zero;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        public Vector3 aimDirection = new Vector3(0f, 0f, 1f);
        public ButtonState skill2;
        public ButtonState skill4;

        public struct ButtonState
        {
            public bool down;
        }

        public Vector3 aimOrigin => this.transform.position;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public DamageType damageType;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public List<DamageInfo> damageTaken;

        public bool alive => this.health > 0f;

        private void Awake()
        {
            this.damageTaken = new List<DamageInfo>();
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            // Subtracts the damage, doubled on a crit, straight from health. The game's TakeDamage
            // also reduces damage by armor and takes it from barrier and shield first.
            this.health -= damageInfo.crit ? damageInfo.damage * 2f : damageInfo.damage;
            this.damageTaken.Add(damageInfo);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent => this.GetComponent<HealthComponent>();

        public TeamIndex teamIndex => this.GetComponent<TeamComponent>().teamIndex;
    }

    public class ChildLocator : MonoBehaviour
    {
        /// <summary>
        /// Finds a child by name with transform.Find. The game's ChildLocator looks the name up in
        /// its own list of name and transform pairs.
        /// </summary>
        public Transform FindChild(string childName) => this.transform.Find(childName);
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill secondary;
        public GenericSkill special;
    }

    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily skillFamily;
        public SkillDef skillDef;

        /// <summary>
        /// Sets the skill def's activation state on the state machine that the def names, unless the
        /// state running there may not be interrupted at the def's priority.
        /// </summary>
        public bool ExecuteIfReady()
        {
            // No stock or cooldown is checked or spent here, unlike the game's GenericSkill, so
            // every call at a high enough priority activates the skill. A def that names no
            // machine on the body makes stateMachine null, and the next line then throws.
            EntityStateMachine stateMachine = EntityStateMachine.FindByCustomName(this.gameObject, this.skillDef.activationStateMachineName);
            if (stateMachine.state.GetMinimumInterruptPriority() > this.skillDef.interruptPriority)
            {
                return false;
            }
            EntityState state = EntityState.Instantiate(this.skillDef.activationState.stateType);
            if (state is BaseSkillState skillState)
            {
                skillState.activatorSkillSlot = this;
            }
            stateMachine.SetNextState(state);
            return true;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;
        public CommonComponentCache commonComponents;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(stateMachine => stateMachine.customName == customName);
        }

        private void Awake()
        {
            this.commonComponents = new CommonComponentCache { characterBody = this.GetComponent<CharacterBody>() };
        }

        private void Start()
        {
            this.SetNextStateToMain();
        }

        /// <summary>
        /// The old state exits and the new one enters at once.
        /// </summary>
        public void SetNextState(EntityState newNextState)
        {
            // The game's SetNextState only stores the new state, and the machine swaps it in on
            // its next FixedUpdate or Update. Here the old state exits and the new one enters
            // within this call.
            this.state?.OnExit();
            newNextState.outer = this;
            this.state = newNextState;
            newNextState.OnEnter();
        }

        public void SetNextStateToMain()
        {
            this.SetNextState(EntityState.Instantiate(this.mainStateType.stateType));
        }

        private void FixedUpdate()
        {
            this.state.FixedUpdate();
        }

        private void Update()
        {
            this.state.Update();
        }

        private void OnDestroy()
        {
            this.state?.OnExit();
        }
    }

    public static class Util
    {
        private static readonly System.Random random = new System.Random();

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => random.NextDouble() * 100.0 < percentChance;

        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) => outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.magnitude > 0f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static uint PlayScaledSound(string soundString, GameObject gameObject, float rate) => 0;
    }

    public static class EffectManager
    {
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
        }
    }

    /// <summary>
    /// Builds once the game's prefabs that the plug-in loads by path: the mage's body and the
    /// projectiles, ghosts and effects of its skills.
    /// </summary>
    public static class GamePrefabs
    {
        public static void Build()
        {
            foreach (string bolt in new[] { "MageFireboltBasic", "MageFirebolt", "MageLightningboltBasic" })
            {
                Projectile("prefabs/projectiles/" + bolt, 80f, DamageType.Generic);
            }
            Projectile("prefabs/projectiles/MageIceBombProjectile", 80f, DamageType.Freeze2s).GetComponent<ProjectileController>().ghostPrefab = Prefab("prefabs/projectileghosts/MageIceBombGhost");
            GameObject lightningBomb = Projectile("prefabs/projectiles/MageLightningBombProjectile", 40f, DamageType.Stun1s);
            lightningBomb.GetComponent<ProjectileController>().ghostPrefab = Prefab("prefabs/projectileghosts/MageLightningBombGhost");
            lightningBomb.AddComponent<AntiGravityForce>();
            lightningBomb.AddComponent<ProjectileProximityBeamController>();
            foreach (string effect in new[] { "muzzleflashes/MuzzleflashMageIceLarge", "muzzleflashes/MuzzleflashMageLightningLarge", "impacteffects/HealthOrbFlash", "ChargeMageLightningBomb", "ChargeMageIceBomb", "MageFlamethrowerEffect" })
            {
                Prefab("prefabs/effects/" + effect);
            }

            GameObject mage = new GameObject("MageBody");
            CharacterBody body = mage.AddComponent<CharacterBody>();
            body.damage = 12f;
            body.attackSpeed = 1f;
            body.moveSpeed = 7f;
            body.crit = 1f;
            mage.AddComponent<CharacterMotor>();
            mage.AddComponent<InputBankTest>();
            mage.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            SkillLocator skillLocator = mage.AddComponent<SkillLocator>();
            skillLocator.secondary = Skill(mage, Def(typeof(ChargeNovabomb), "MAGE_SECONDARY_LIGHTNING"), Def(typeof(ChargeIcebomb), "MAGE_SECONDARY_ICE"));
            skillLocator.special = Skill(mage, Def(typeof(Flamethrower), "MAGE_SPECIAL_FIRE"));
            foreach ((string machineName, Type mainState) in new[] { ("Body", typeof(GenericCharacterMain)), ("Weapon", typeof(Idle)), ("Jet", typeof(Idle)) })
            {
                EntityStateMachine stateMachine = mage.AddComponent<EntityStateMachine>();
                stateMachine.customName = machineName;
                stateMachine.mainStateType = new SerializableEntityStateType(mainState);
            }
            mage.AddComponent<ChildLocator>();
            foreach ((string muzzle, float x) in new[] { ("MuzzleLeft", -0.4f), ("MuzzleRight", 0.4f), ("MuzzleCenter", 0f), ("MuzzleBetween", 0f) })
            {
                new GameObject(muzzle).transform.parent = mage.transform;
                mage.transform.Find(muzzle).localPosition = new Vector3(x, 1.5f, 0.5f);
            }
            Resources.Add("prefabs/characterbodies/MageBody", mage);
        }

        private static GameObject Prefab(string path)
        {
            GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            Resources.Add(path, prefab);
            return prefab;
        }

        private static GameObject Projectile(string path, float velocity, DamageType damageType)
        {
            GameObject projectile = Prefab(path);
            projectile.AddComponent<ProjectileController>();
            projectile.AddComponent<ProjectileDamage>().damageType = damageType;
            projectile.AddComponent<ProjectileSimple>().velocity = velocity;
            return projectile;
        }

        private static SkillDef Def(Type activationState, string token)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.activationState = new SerializableEntityStateType(activationState);
            skillDef.activationStateMachineName = "Weapon";
            skillDef.interruptPriority = InterruptPriority.Skill;
            skillDef.skillNameToken = token + "_NAME";
            skillDef.skillDescriptionToken = token + "_DESCRIPTION";
            return skillDef;
        }

        private static GenericSkill Skill(GameObject body, params SkillDef[] variants)
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skill.skillFamily.variants = variants.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef }).ToArray();
            skill.skillDef = variants[0];
            return skill;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public int baseMaxStock;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool fullRestockOnAssign;
        public bool isBullets;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool noSprint;
        public int rechargeStock;
        public int requiredStock;
        public float shootDelay;
        public int stockToConsume;
        public Sprite icon;
        public bool dontAllowPastMaxStocks;
        public string skillDescriptionToken;
        public string skillName;
        public string skillNameToken;
        public string[] keywordTokens;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants;

        public struct Variant
        {
            public SkillDef skillDef;
            public string unlockableName;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;

        public abstract void OnArrival();
    }

    public class LightningOrb : Orb
    {
        public List<HealthComponent> bouncedObjects;
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damageValue;
        public bool isCrit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public int bouncesRemaining;
        public LightningType lightningType;
        public float procCoefficient;
        public float range;

        public enum LightningType
        {
            Ukulele
        }

        /// <summary>
        /// The nearest live hurt box of another team within range of the position that is not yet in
        /// bouncedObjects; it then joins them, so that the next call finds another.
        /// </summary>
        public HurtBox PickNextTarget(Vector3 position)
        {
            HurtBox nextTarget = Object.FindObjectsOfType<HurtBox>()
                .Where(hurtBox => hurtBox.teamIndex != this.teamIndex && hurtBox.healthComponent.alive && !this.bouncedObjects.Contains(hurtBox.healthComponent))
                .Where(hurtBox => Vector3.Distance(position, hurtBox.transform.position) <= this.range)
                .OrderBy(hurtBox => Vector3.Distance(position, hurtBox.transform.position))
                .FirstOrDefault();
            if (nextTarget)
            {
                this.bouncedObjects.Add(nextTarget.healthComponent);
            }
            return nextTarget;
        }

        public override void OnArrival()
        {
            // Deals a single hit to the target and nothing more. bouncesRemaining, range and
            // procCoefficient go unused here, whereas the game's lightning orb bounces on to a new
            // target while bounces remain.
            this.target.healthComponent.TakeDamage(new DamageInfo { damage = this.damageValue, crit = this.isCrit, damageType = this.damageType });
        }
    }

    public class OrbManager
    {
        public static readonly OrbManager instance = new OrbManager();

        /// <summary>
        /// The orb arrives at once: its damage reaches the target without the flight.
        /// </summary>
        public void AddOrb(Orb orb)
        {
            orb.OnArrival();
        }
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Spawns a copy of the prefab carrying the damage, crit, force and owner of the info, and the
        /// prefab's own damage type unless the info overrides it.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            projectile.GetComponent<ProjectileController>().owner = fireProjectileInfo.owner;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = fireProjectileInfo.damage;
            projectileDamage.crit = fireProjectileInfo.crit;
            projectileDamage.force = fireProjectileInfo.force;
            projectileDamage.damageType = fireProjectileInfo.damageTypeOverride ?? projectileDamage.damageType;
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public GameObject owner;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float velocity;
    }

    public class AntiGravityForce : MonoBehaviour
    {
        public float antiGravityCoefficient;
    }

    public class ProjectileProximityBeamController : MonoBehaviour
    {
        public float damageCoefficient;
        public int attackFireCount;
        public float attackRange;
        public float listClearInterval;
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;

        protected GameObject gameObject => this.outer.gameObject;

        protected CharacterBody characterBody => this.outer.commonComponents.characterBody;

        /// <summary>
        /// The example host plays the one local player, on the server.
        /// </summary>
        protected bool isAuthority => NetworkServer.active;

        public static EntityState Instantiate(Type stateType) => (EntityState)Activator.CreateInstance(stateType);

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            this.fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }

        protected Animator GetModelAnimator() => this.gameObject.GetComponent<Animator>();

        protected ChildLocator GetModelChildLocator() => this.gameObject.GetComponent<ChildLocator>();

        protected Ray GetAimRay() => new Ray(this.characterBody.inputBank.aimOrigin, this.characterBody.inputBank.aimDirection);

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
        }

        protected void StartAimMode(float duration, bool snap)
        {
        }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            this.attackSpeedStat = this.characterBody.attackSpeed;
            this.damageStat = this.characterBody.damage;
            this.critStat = this.characterBody.crit;
        }

        protected bool RollCrit() => Util.CheckRoll(this.critStat, this.characterBody.master);
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        /// <summary>
        /// Whether the key of the slot that activated this state is held.
        /// </summary>
        protected bool IsKeyDownAuthority()
        {
            SkillLocator skillLocator = this.characterBody.GetComponent<SkillLocator>();
            InputBankTest inputBank = this.characterBody.inputBank;
            // Only the secondary and special slots are mapped here, so any other slot reads as not
            // held. The game also maps the primary and utility slots to their keys.
            return this.activatorSkillSlot == skillLocator.secondary ? inputBank.skill2.down : this.activatorSkillSlot == skillLocator.special && inputBank.skill4.down;
        }
    }

    public class Idle : EntityState
    {
    }

    /// <summary>
    /// Empty here. The game's main body state turns the input bank's move vector, jump and sprint
    /// into movement, so in this stub nothing moves the body from input.
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
    }
}

namespace EntityStates.Mage
{
    /// <summary>
    /// The mage's hover; its movement is the game's and is not rebuilt here.
    /// </summary>
    public class JetpackOn : BaseState
    {
        public override void OnEnter()
        {
            On.EntityStates.Mage.JetpackOn.RunOnEnter(this, self => base.OnEnter());
        }

        public override void OnExit()
        {
            On.EntityStates.Mage.JetpackOn.RunOnExit(this, self => base.OnExit());
        }
    }
}

namespace EntityStates.Mage.Weapon
{
    /// <summary>
    /// The flames last their duration; the damage they deal is the game's and is not rebuilt here.
    /// </summary>
    public class Flamethrower : BaseState
    {
        public static float radius = 2f;
        public float maxDistance = 20f;
        public GameObject flamethrowerEffectPrefab = Resources.Load<GameObject>("prefabs/effects/MageFlamethrowerEffect");
        private const float baseFlamethrowerDuration = 3f;
        private float flamethrowerDuration;

        public override void OnEnter()
        {
            On.EntityStates.Mage.Weapon.Flamethrower.RunOnEnter(this, self =>
            {
                base.OnEnter();
                this.flamethrowerDuration = baseFlamethrowerDuration / this.attackSpeedStat;
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (this.fixedAge >= this.flamethrowerDuration && this.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            On.EntityStates.Mage.Weapon.Flamethrower.RunOnExit(this, self => base.OnExit());
        }
    }

    public class ChargeNovabomb : BaseSkillState
    {
        public GameObject chargeEffectPrefab = Resources.Load<GameObject>("prefabs/effects/ChargeMageLightningBomb");
    }

    public class ChargeIcebomb : BaseSkillState
    {
        public GameObject chargeEffectPrefab = Resources.Load<GameObject>("prefabs/effects/ChargeMageIceBomb");
    }
}

public static class AkSoundEngine
{
    public static void StopPlayingID(uint in_playingID)
    {
    }
}
