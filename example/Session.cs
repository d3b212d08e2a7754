/*
 * Runs one stage for the text host over the Artificer2 plug-in. The constructor builds the game
 * prefabs and loads the plug-in only for the first session, keeping the plug-in in a static field.
 * It then clears the other root objects, prints what was loaded, spawns the mage from its prefab
 * and runs one fixed step. Execute splits a command line into a word and numbers and dispatches on
 * the word. Every case has a guard, and a line that no guarded case takes prints Usage. The body
 * and the enemies list are the state that the commands change and that status prints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using EntityStates.Mage;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The host's part of the game: loads the plug-in as the loader does, spawns the mage on a new
    /// stage, and plays the typed commands through the game's stand-in.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Printed whenever a line matches no case or a case's guard fails.
        /// </summary>
        public const string Usage = "usage: enemy X Y Z HEALTH | attackspeed V | move X Y Z | select N | press KEY | release KEY | wait SECONDS | status (KEY: skill2, skill4, jump)";
        /// <summary>
        /// Static, so it outlives each session; it is null only until the first Session is built.
        /// </summary>
        private static BaseUnityPlugin plugin;
        private readonly TextWriter output;
        public readonly CharacterBody body;
        /// <summary>
        /// Kept in spawn order; status prints the enemies in this order, and the list starts empty
        /// for each session.
        /// </summary>
        public readonly List<HealthComponent> enemies = new List<HealthComponent>();

        /// <summary>
        /// The plug-in is loaded once per process, as in the game: its hooks are static. Each session
        /// is a new stage, so the objects of the last one are destroyed.
        /// </summary>
        public Session(TextWriter output)
        {
            this.output = output;
            // The prefabs are built before the plug-in is added, so they already exist when the
            // plug-in's Awake runs inside AddComponent.
            if (plugin is null)
            {
                GamePrefabs.Build();
                // Single throws unless exactly one type in the Artificer2 assembly carries
                // BepInPlugin.
                Type pluginType = Assembly.Load("Artificer2").GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
                plugin = (BaseUnityPlugin)new GameObject(pluginType.Name).AddComponent(pluginType);
            }
            // Runs for every session, the first included: each root object except the plug-in's is
            // destroyed, and its children go with it. This session's body is instantiated only
            // afterwards, so it is not among them.
            foreach (Transform transform in Object.FindObjectsOfType<Transform>())
            {
                if (!transform.parent && transform.gameObject != plugin.gameObject)
                {
                    Object.Destroy(transform.gameObject);
                }
            }
            BepInPlugin info = plugin.GetType().GetCustomAttribute<BepInPlugin>();
            output.WriteLine($"loaded {info.Name} {info.Version} ({info.GUID})");
            // Read after the plug-in has loaded, so the velocities printed are the ones the bolt
            // prefabs hold after its load.
            foreach (string bolt in new[] { "MageFireboltBasic", "MageFirebolt", "MageLightningboltBasic" })
            {
                output.WriteLine($"bolt {bolt}: velocity {Resources.Load<GameObject>("prefabs/projectiles/" + bolt).GetComponent<ProjectileSimple>().velocity}");
            }
            // The body is a scene copy of the MageBody prefab; Locator and SecondaryFamily are
            // read from this copy on each use.
            this.body = Object.Instantiate(Resources.Load<GameObject>("prefabs/characterbodies/MageBody")).GetComponent<CharacterBody>();
            // Each variant is printed with the index that "select N" accepts.
            SkillFamily.Variant[] variants = this.SecondaryFamily.variants;
            for (int i = 0; i < variants.Length; i++)
            {
                output.WriteLine($"secondary {i}: {Language.GetString(variants[i].skillDef.skillNameToken)}: {Language.GetString(variants[i].skillDef.skillDescriptionToken)}");
            }
            // The stage's first frame, in which the new objects start.
            EngineLoop.FixedStep();
        }

        private SkillLocator Locator => this.body.GetComponent<SkillLocator>();

        private SkillFamily SecondaryFamily => this.Locator.secondary.skillFamily;

        public IEnumerable<ProjectileController> Projectiles => Object.FindObjectsOfType<ProjectileController>();

        public void Execute(string line)
        {
            // Repeated spaces give no empty words, so "  wait   1 " gives ["wait", "1"]; a blank
            // line gives no words, and FirstOrDefault then gives null.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Every word after the first is parsed as an invariant float, and a word that does not
            // parse becomes NaN. For example, "move 1 x 0" gives [1, NaN, 0], so numeric is false.
            float[] numbers = words.Skip(1).Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : float.NaN).ToArray();
            // IsFinite also rejects "Infinity" typed as text. With no numbers, All gives true, so
            // each case checks its own count.
            bool numeric = numbers.All(float.IsFinite);
            // A case whose guard fails does not return, so control falls to the Usage line below.
            switch (words.FirstOrDefault())
            {
                case null:
                    return;
                case "enemy" when numeric && numbers.Length == 4:
                    this.SpawnEnemy(new Vector3(numbers[0], numbers[1], numbers[2]), numbers[3]);
                    return;
                case "attackspeed" when numeric && numbers.Length == 1:
                    this.body.attackSpeed = numbers[0];
                    return;
                case "move" when numeric && numbers.Length == 3:
                    this.body.inputBank.moveVector = new Vector3(numbers[0], numbers[1], numbers[2]);
                    return;
                // Parsed as an int, so "select 1.0" fails. With two variants, "select 2" fails the
                // range check and prints Usage.
                case "select" when words.Length == 2 && int.TryParse(words[1], out int variant) && variant >= 0 && variant < this.SecondaryFamily.variants.Length:
                    // As the loadout does: the secondary slot takes variant N of its family.
                    this.Locator.secondary.skillDef = this.SecondaryFamily.variants[variant].skillDef;
                    return;
                // Press runs inside the guard, so its side effects happen during matching. An
                // unknown key makes it return false, and the line then ends in Usage.
                case "press" when words.Length == 2 && this.Press(words[1], true):
                case "release" when words.Length == 2 && this.Press(words[1], false):
                    return;
                case "wait" when numeric && numbers.Length == 1:
                    // The step count is seconds divided by the fixed step, rounded to even. With a
                    // fixed step of 0.02 s, "wait 1" runs 50 steps, and "wait 0.01" rounds 0.5 to
                    // 0 and runs none. Status is still printed afterwards.
                    for (double step = Math.Round(numbers[0] / Time.fixedDeltaTime); step > 0; step--)
                    {
                        EngineLoop.FixedStep();
                    }
                    this.PrintStatus();
                    return;
                case "status" when words.Length == 1:
                    this.PrintStatus();
                    return;
            }
            this.output.WriteLine(Usage);
        }

        private void SpawnEnemy(Vector3 position, float health)
        {
            // Numbered from the current count, so the first enemy is "enemy 1".
            GameObject enemy = new GameObject("enemy " + (this.enemies.Count + 1));
            enemy.transform.position = position;
            enemy.AddComponent<CharacterBody>();
            // Placed on a team other than the mage's Player team.
            enemy.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            HealthComponent healthComponent = enemy.AddComponent<HealthComponent>();
            healthComponent.health = health;
            enemy.AddComponent<HurtBox>();
            this.enemies.Add(healthComponent);
        }

        /// <summary>
        /// A skill key activates its slot's skill as the game does when pressed; the jump key sets the
        /// jetpack on the "Jet" machine, and its release returns that machine to its main state.
        /// </summary>
        private bool Press(string key, bool down)
        {
            // Both press and release set the button's held state, which running states may read.
            // Only a press activates the slot, and the result of ExecuteIfReady is ignored, so a
            // refused activation still counts as handled.
            InputBankTest inputBank = this.body.inputBank;
            switch (key)
            {
                case "skill2":
                    inputBank.skill2.down = down;
                    if (down)
                    {
                        this.Locator.secondary.ExecuteIfReady();
                    }
                    return true;
                case "skill4":
                    inputBank.skill4.down = down;
                    if (down)
                    {
                        this.Locator.special.ExecuteIfReady();
                    }
                    return true;
                case "jump":
                    // The body must have a machine named "Jet"; otherwise jet is null, and the
                    // call below throws.
                    EntityStateMachine jet = EntityStateMachine.FindByCustomName(this.body.gameObject, "Jet");
                    if (down)
                    {
                        jet.SetNextState(new JetpackOn());
                    }
                    else
                    {
                        jet.SetNextStateToMain();
                    }
                    return true;
            }
            // An unknown key returns false, which makes the press or release guard fail.
            return false;
        }

        /// <summary>
        /// Shows at most two decimals and drops trailing zeros: (1.5, 0, 2.257) prints as "(1.5, 0,
        /// 2.26)".
        /// </summary>
        private static string Format(Vector3 position) => $"({position.x:0.##}, {position.y:0.##}, {position.z:0.##})";

        private void PrintStatus()
        {
            this.output.WriteLine($"mage at {Format(this.body.transform.position)}, air control {this.body.characterMotor.airControl:0.##}, sprinting {this.body.isSprinting}");
            // Each entry of activeBuffsList is followed by the timers of all timed buffs with the
            // same index. A buff that is listed twice is printed twice, each time with all of its
            // timers.
            this.output.WriteLine("buffs: " + string.Join(", ", this.body.activeBuffsList.Select(buff => BuffCatalog.GetBuffDef(buff).name
                + string.Concat(this.body.timedBuffs.Where(timedBuff => timedBuff.buffIndex == buff).Select(timedBuff => $" ({timedBuff.timer:0.##} s left)")))));
            // Gives one entry per state machine, for example "Weapon: Flamethrower (range 20,
            // effect scale 1)", where the scale is the effect prefab's local z scale.
            this.output.WriteLine(string.Join(", ", this.body.gameObject.GetComponents<EntityStateMachine>().Select(stateMachine => $"{stateMachine.customName}: {stateMachine.state.GetType().Name}"
                + (stateMachine.state is Flamethrower flamethrower ? $" (range {flamethrower.maxDistance:0.##}, effect scale {flamethrower.flamethrowerEffectPrefab.transform.localScale.z:0.##})" : ""))));
            foreach (HealthComponent enemy in this.enemies)
            {
                // Hits are grouped by damage type in order of first appearance, for example "3
                // Stun1s, 1 Generic"; with no hits, nothing follows the colon.
                this.output.WriteLine($"{enemy.gameObject.name} at {Format(enemy.transform.position)}: health {enemy.health:0.##}, hits taken: "
                    + string.Join(", ", enemy.damageTaken.GroupBy(damageInfo => damageInfo.damageType).Select(hits => $"{hits.Count()} {hits.Key}")));
            }
            foreach (ProjectileController projectile in this.Projectiles)
            {
                ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
                // Each projectile must carry ProjectileDamage and ProjectileSimple, or this line
                // throws. A null ghost prints as nothing.
                this.output.WriteLine($"projectile {projectile.gameObject.name}: damage {projectileDamage.damage:0.##}, {projectileDamage.damageType}, velocity {projectile.GetComponent<ProjectileSimple>().velocity:0.##}, ghost {projectile.ghostPrefab?.name}");
            }
        }
    }
}
