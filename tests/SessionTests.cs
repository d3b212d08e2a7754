/*
 * Drives the example host through its typed commands and checks what the loaded Artificer2
 * plug-in's skills do. xUnit builds a new SessionTests for each test, so each test gets its own
 * Session, which writes to its own StringWriter. The load test reads only what that constructor
 * printed. Run hands lines to Session.Execute one by one, in order, so an assertion placed between
 * two Run calls sees the state left by the lines run so far. The private properties read results
 * from the session's body, its "Weapon" state machine and the scene.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using EntityStates;
using EntityStates.Mage.Weapon;
using Example;
using RoR2;
using RoR2.Projectile;
using Xunit;

// The plug-in is loaded once per process and its hooks are static, so the tests share it in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test plays a new stage of the example host, with a new mage, through typed commands.
    /// </summary>
    public class SessionTests
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Session session;

        public SessionTests()
        {
            this.session = new Session(this.output);
        }

        private CharacterBody Body => this.session.body;

        /// <summary>
        /// Looks the machine up again on each access, so tests always read the body's current
        /// "Weapon" machine.
        /// </summary>
        private EntityStateMachine WeaponMachine => EntityStateMachine.FindByCustomName(this.Body.gameObject, "Weapon");

        private EntityState Weapon => this.WeaponMachine.state;

        /// <summary>
        /// The name ends in "(Clone)" because Instantiate appends it. FindObjectsOfType walks only
        /// the scene list, so a prefab asset with the same name is not counted.
        /// </summary>
        private bool SpearEffectLeft => UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>().Any(transform => transform.gameObject.name == "mageIceSpearEffectClone(Clone)");

        private void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                this.session.Execute(line);
            }
        }

        [Fact]
        public void LoadPrintsThePluginRegistersBuffsAndSkillsAndSpeedsUpBolts()
        {
            // Only the output of the Session constructor is present here, because this test runs
            // no commands.
            string[] lines = this.output.ToString().Split('\n');
            Assert.StartsWith("loaded Artificer2 1.0.1 (com.prirovio.Artificer2)", lines[0]);
            Assert.Equal(3, lines.Count(line => line.StartsWith("bolt ") && line.Contains("velocity 120")));
            Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex("AirDodgeON"));
            Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex("AirDodgeCD"));
            // The indexes are positions among the secondary lines only, so a change in how many
            // variants print before them moves both asserts.
            string[] variants = lines.Where(line => line.StartsWith("secondary ")).ToArray();
            Assert.Equal(4, variants.Length);
            Assert.StartsWith("secondary 2: NovaBomb2: ", variants[2]);
            Assert.Contains("400%-2000% damage", variants[2]);
            Assert.Contains("200% damage", variants[2]);
            Assert.StartsWith("secondary 3: IceSpear2: ", variants[3]);
            Assert.Contains("850% damage", variants[3]);
        }

        [Fact]
        public void FlamethrowerRangeGrowsWithAttackSpeedAndItsEndClearsTheFlag()
        {
            // In this run, attack speed 1.3 expects a range of 43.2 and an effect z scale of 2.16.
            this.Run("attackspeed 1.3", "press skill4", "wait 0.1");
            Flamethrower flamethrower = Assert.IsType<Flamethrower>(this.Weapon);
            Assert.Equal(43.2, flamethrower.maxDistance, 0.01);
            // In all three flamethrower cases the expected scale is the expected range divided by
            // 20: 43.2/20 = 2.16, 80/20 = 4 and 25/20 = 1.25.
            Assert.Equal(2.16, flamethrower.flamethrowerEffectPrefab.transform.localScale.z, 0.01);
            this.Run("release skill4", "wait 3");
            Assert.IsType<Idle>(this.Weapon);
            // The skill key was released before the state ended, so pressing jump here is expected
            // to sprint. SprintIsNotForcedWhileTheSpecialKeyIsHeld asserts the opposite when the
            // key stays down.
            this.Run("press jump");
            Assert.True(this.Body.isSprinting);
        }

        [Theory]
        [InlineData(2.5f, 80, 4)]
        [InlineData(0.85f, 25, 1.25)]
        public void FlamethrowerRangeIsCappedAndShrinksUnderBaseAttackSpeed(float attackSpeed, double range, double scale)
        {
            this.Run("attackspeed " + attackSpeed.ToString(CultureInfo.InvariantCulture), "press skill4", "wait 0.1");
            Flamethrower flamethrower = Assert.IsType<Flamethrower>(this.Weapon);
            Assert.Equal(range, flamethrower.maxDistance, 0.01);
            Assert.Equal(scale, flamethrower.flamethrowerEffectPrefab.transform.localScale.z, 0.01);
        }

        [Fact]
        public void JetpackDashesAlongTheMoveInputThenCoolsDown()
        {
            this.Run("move 1 0 0", "press jump", "wait 0.5");
            // Air control is 1 while jump is held during the dash, and 0.25 once it is released.
            Assert.Equal(1f, this.Body.characterMotor.airControl);
            this.Run("release jump");
            Assert.Equal(0.25f, this.Body.characterMotor.airControl);
            this.Run("wait 0.7");
            // After 1.2 s of game time with move input +x, the dash is expected to have covered
            // about 10 units along x.
            Assert.InRange(this.Body.transform.position.x, 10f, 10.6f);
            Assert.Equal(0.25f, this.Body.characterMotor.airControl);
            Assert.False(this.Body.HasBuff(BuffCatalog.FindBuffIndex("AirDodgeON")));
            Assert.True(this.Body.HasBuff(BuffCatalog.FindBuffIndex("AirDodgeCD")));
            Assert.True(this.Body.isSprinting);
        }

        [Fact]
        public void SecondDashIsRefusedUntilTheCooldownDebuffExpires()
        {
            this.Run("move 1 0 0", "press jump", "wait 1.2", "release jump", "press jump", "wait 1.2");
            // x has not moved past the first dash's 10 to 10.6 range, so the second press was
            // refused while AirDodgeCD was on.
            Assert.InRange(this.Body.transform.position.x, 10f, 10.6f);
            this.Run("release jump", "wait 1");
            Assert.False(this.Body.HasBuff(BuffCatalog.FindBuffIndex("AirDodgeCD")));
            this.Run("press jump", "wait 1.2");
            // The range is the first dash's range doubled (20 to 21.2), so the later dash covers
            // the same distance as the first one.
            Assert.InRange(this.Body.transform.position.x, 20f, 21.2f);
        }

        [Fact]
        public void SprintIsNotForcedWhileTheSpecialKeyIsHeld()
        {
            this.Run("press skill4", "wait 3.5");
            Assert.IsType<Idle>(this.Weapon);
            this.Run("press jump");
            Assert.False(this.Body.isSprinting);
        }

        [Fact]
        public void NovaBomb2StrikesEnemiesWhileChargingThenThrowsTheBomb()
        {
            // The enemies at x = 10 and 20 are in reach. The lightning test below shows that one
            // at 40 is not.
            this.Run("select 2", "enemy 10 0 0 500", "enemy 20 0 0 500", "press skill2", "wait 2.5");
            foreach (HealthComponent enemy in this.session.enemies)
            {
                Assert.NotEmpty(enemy.damageTaken);
                Assert.All(enemy.damageTaken, hit => Assert.Equal(24f, hit.damage));
                // Crits count double (48), so the expected health holds whatever mix of crits the
                // hits rolled.
                Assert.Equal(500f - enemy.damageTaken.Sum(hit => hit.crit ? 48f : 24f), enemy.health);
            }
            ProjectileController bomb = Assert.Single(this.session.Projectiles);
            Assert.Equal("mageLightningBombClone(Clone)", bomb.gameObject.name);
            // By the formula in the early-release test, a charge held past 1.5 s clamps t to 1,
            // giving 12 × 20 = 240.
            Assert.Equal(240, bomb.GetComponent<ProjectileDamage>().damage, 0.01);
            Assert.Equal(30f, bomb.GetComponent<ProjectileSimple>().velocity);
            Assert.IsType<Idle>(this.Weapon);
        }

        [Fact]
        public void LightningSkipsAStruckEnemyUntilItsWindowPassesAndStrikesNothingOutOfRange()
        {
            // Only the nearest enemy is struck after 0.1 s. The one at 20 is struck by 0.6 s, the
            // first enemy a second time by 1.0 s, and the one at 40 never.
            this.Run("select 2", "enemy 10 0 0 500", "enemy 20 0 0 500", "enemy 40 0 0 500", "press skill2", "wait 0.1");
            HealthComponent[] enemies = this.session.enemies.ToArray();
            Assert.Single(enemies[0].damageTaken);
            Assert.Empty(enemies[1].damageTaken);
            this.Run("wait 0.5");
            Assert.Single(enemies[0].damageTaken);
            Assert.Single(enemies[1].damageTaken);
            this.Run("wait 0.4");
            Assert.Equal(2, enemies[0].damageTaken.Count);
            Assert.Empty(enemies[2].damageTaken);
        }

        [Fact]
        public void LightningWithNoEnemyInRangeStrikesNothingAndTheBombStillFlies()
        {
            this.Run("select 2", "enemy 40 0 0 500", "press skill2", "wait 2");
            Assert.Empty(this.session.enemies[0].damageTaken);
            Assert.Single(this.session.Projectiles);
        }

        [Fact]
        public void NovaBomb2ReleasedEarlyThrowsAtHalfASecondWithDamageFromTheCharge()
        {
            this.Run("select 2", "press skill2", "wait 0.2", "release skill2", "wait 0.25");
            // No bomb is expected 0.45 s after the press but one is 0.1 s later, which places the
            // throw near the half-second mark.
            Assert.Empty(this.session.Projectiles);
            this.Run("wait 0.1");
            // 12 damage * lerp(4, 20, 0.5 s / 1.5 s)
            Assert.Equal(112, Assert.Single(this.session.Projectiles).GetComponent<ProjectileDamage>().damage, 0.5);
        }

        [Fact]
        public void IceSpear2FiresThreeSpearsAfterAFullChargeOnlyTheThirdFreezing()
        {
            this.Run("select 3", "press skill2", "wait 1.5", "release skill2", "wait 1.5");
            ProjectileDamage[] spears = this.session.Projectiles.Select(spear => spear.GetComponent<ProjectileDamage>()).ToArray();
            Assert.Equal(new[] { DamageType.Generic, DamageType.Generic, DamageType.Freeze2s }, spears.Select(spear => spear.damageType));
            // Every spear is expected to carry 102 damage and a velocity of 150, whichever one
            // freezes.
            Assert.All(spears, spear => Assert.Equal(102, spear.damage, 0.01));
            Assert.All(spears, spear => Assert.Equal(150f, spear.GetComponent<ProjectileSimple>().velocity));
            // Once the spears are out, no charge effect is left in the scene.
            Assert.False(this.SpearEffectLeft);
            Assert.IsType<Idle>(this.Weapon);
            // A stun sets the weapon machine to Idle, as the game does: the charge's effects go with it.
            this.Run("press skill2", "wait 1");
            Assert.True(this.SpearEffectLeft);
            this.WeaponMachine.SetNextState(new Idle());
            Assert.False(this.SpearEffectLeft);
        }

        [Theory]
        [InlineData("0.6", 1)]
        [InlineData("1", 2)]
        public void IceSpear2SpearCountFollowsTheHoldTime(string holdSeconds, int spears)
        {
            this.Run("select 3", "press skill2", "wait " + holdSeconds, "release skill2", "wait 1.5");
            Assert.Equal(spears, this.session.Projectiles.Count());
            Assert.Equal(DamageType.Generic, this.session.Projectiles.Last().GetComponent<ProjectileDamage>().damageType);
        }
    }
}
