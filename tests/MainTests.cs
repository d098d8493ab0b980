using System;
using System.Windows.Forms;
using GTA;
using Xunit;

// The stand-in's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExecutePed.Tests
{
    public class MainTests
    {
        /// <summary>
        /// Next(min, max) returns the same roll whatever the bounds, so a test decides the outcome
        /// of the script's roll; the other Random members are not overridden.
        /// </summary>
        class FixedRoll : Random
        {
            readonly int roll;

            public FixedRoll(int roll)
            {
                this.roll = roll;
            }

            public override int Next(int minValue, int maxValue)
            {
                return roll;
            }
        }

        readonly Ped player;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. Clearing must
        /// come before making the player because each Ped adds itself to World.Peds, and people
        /// left from an earlier test would otherwise be in the world too.
        /// </summary>
        public MainTests()
        {
            World.Peds.Clear();
            Game.HeldKeys.Clear();
            player = new Ped("player", PedType.CivMale, new Vector3(0f, 0f, 0f), 0f);
            Game.LocalPlayer = new Player(player);
        }

        // The game's part: the player aims at the person, holds the attack key and presses T.
        static Main Hold(Ped ped)
        {
            Main script = new Main();
            // A roll of 10 lies outside the 1 to 3 on which a civilian calls the police, so no
            // call happens unless a test sets another roll.
            script.random = new FixedRoll(10);
            Game.LocalPlayer.Target = ped;
            Game.HeldKeys.Add(GameKey.Attack);
            script.PressKey(Keys.T);
            return script;
        }

        // A person 4 units ahead of the player, facing away.
        static Ped Target(PedType type)
        {
            return new Ped("target", type, new Vector3(0f, 4f, 0f), 0f);
        }

        // A person 10 units behind the player, facing them, so they have spotted the player.
        static Ped Witness(PedType type)
        {
            return new Ped("witness", type, new Vector3(0f, -10f, 0f), 0f);
        }

        // Every end of the watch lets go of the person and resets the flag, so a flag that stays set
        // shows the watch has gone.
        static void AssertWatchEnded(Main script)
        {
            Assert.Null(script.fucked);
            script.policeCalled = true;
            script.RunFrame();
            Assert.True(script.policeCalled);
        }

        [Fact]
        public void HoldingATargetedPersonStartsTheWatch()
        {
            Ped ped = Target(PedType.CivFemale);
            Main script = Hold(ped);
            Assert.Same(ped, script.fucked);
            // The target at (0, 4) turned toward the player at the origin: HeadingTo gives
            // atan2(0, -4) = 180 degrees.
            Assert.Equal(180f, ped.Heading, 3);
            Assert.Equal("says PULL_GUN", player.LastAction);
            Assert.Equal("says GUN_RUN", ped.LastAction);

            // T on a second person while one is held does nothing.
            Ped second = new Ped("second", PedType.CivMale, new Vector3(0f, 3f, 0f), 180f);
            Game.LocalPlayer.Target = second;
            script.PressKey(Keys.T);
            Assert.Same(ped, script.fucked);
            Assert.Null(second.LastAction);
        }

        [Fact]
        public void WitnessesReactWhileTheHoldLasts()
        {
            Main script = Hold(Target(PedType.CivFemale));
            Ped witness = Witness(PedType.CivMale);
            script.random = new FixedRoll(1);
            script.RunFrame();
            Assert.Equal(3, Game.LocalPlayer.WantedLevel);
            Assert.Equal("flees from player", witness.LastAction);
        }

        [Fact]
        public void ReleasingTheAttackKeyEndsTheHold()
        {
            Ped ped = Target(PedType.CivFemale);
            Main script = Hold(ped);
            script.policeCalled = true;
            Game.HeldKeys.Clear();
            script.RunFrame();
            Assert.Equal("says HELP", ped.LastAction);
            Assert.False(script.policeCalled);
            AssertWatchEnded(script);
        }

        [Fact]
        public void OnlyAPersonWhoCanBeHeldIsHeld()
        {
            Assert.Null(Hold(null).fucked);
            Ped driver = Target(PedType.CivMale);
            driver.CurrentVehicle = new Vehicle();
            Assert.Null(Hold(driver).fucked);

            // 5 units for someone who has not spotted the player, 10 for someone who has.
            Assert.Null(Hold(new Ped("unaware", PedType.CivMale, new Vector3(0f, 6f, 0f), 0f)).fucked);
            // The unaware person at 6 units faces away (|(180 - 0 + 540) % 360 - 180| = 180 > 90),
            // so the 5-unit limit applies. This one, with heading 180, faces the player with a
            // difference of 0 and is held at 9 units, while the distant one at 11 is not.
            Ped spotted = new Ped("spotted", PedType.CivMale, new Vector3(0f, 9f, 0f), 180f);
            Assert.Same(spotted, Hold(spotted).fucked);
            Assert.Null(Hold(new Ped("distant", PedType.CivMale, new Vector3(0f, 11f, 0f), 180f)).fucked);

            // Turned to face a player who faces 180, the person's heading of 0 meets the target of 360.
            player.Heading = 180f;
            // Before turning, heading 60 is 60 degrees off the direction to the player (0), inside
            // the 90 of the spotted check, and 7 units is within the 10 allowed for someone who
            // has spotted the player.
            Ped turning = new Ped("turning", PedType.CivMale, new Vector3(0f, -7f, 0f), 60f);
            Assert.Same(turning, Hold(turning).fucked);
        }

        [Fact]
        public void ACopWitnessSetsWantedLevelThreeAndEndsTheScan()
        {
            Main script = Hold(Target(PedType.CivFemale));
            Ped cop = Witness(PedType.Cop);
            // The civilian at (10, 0) with heading 270 also faces the player but is made after the
            // cop, so it comes later in World.Peds. Its empty LastAction shows the scan stopped at
            // the cop.
            Ped civilian = new Ped("civilian", PedType.CivMale, new Vector3(10f, 0f, 0f), 270f);
            script.random = new FixedRoll(1);
            script.RunFrame();
            Assert.Equal(3, Game.LocalPlayer.WantedLevel);
            Assert.Null(cop.LastAction);
            Assert.Null(civilian.LastAction);
            Assert.False(script.policeCalled);
        }

        [Fact]
        public void ACivilianCallsOnlyOnARollOfOneToThreeAndOncePerHold()
        {
            Main script = Hold(Target(PedType.CivFemale));
            Witness(PedType.Medic);
            script.random = new FixedRoll(4);
            script.RunFrame();
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
            script.random = new FixedRoll(3);
            script.RunFrame();
            Assert.Equal(3, Game.LocalPlayer.WantedLevel);
            Game.LocalPlayer.WantedLevel = 0;
            script.random = new FixedRoll(1);
            script.RunFrame();
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void TheHeldPersonsHostileGroupFightsAndOthersFleeOrDriveOff()
        {
            Main script = Hold(Target(PedType.GangItalian));
            // All three face the player from 10 units away. The member shares the held person's
            // gang and fights, the rival gang member flees, and the driver in a vehicle drives
            // off; Hold's roll of 10 keeps anyone from calling the police.
            Ped member = Witness(PedType.GangItalian);
            Ped rival = new Ped("rival", PedType.GangIrish, new Vector3(10f, 0f, 0f), 270f);
            Ped driver = new Ped("driver", PedType.Bum, new Vector3(-10f, 0f, 0f), 90f);
            driver.CurrentVehicle = new Vehicle();
            script.RunFrame();
            Assert.Equal("fights player", member.LastAction);
            Assert.Equal("flees from player", rival.LastAction);
            Assert.Equal("drives off", driver.LastAction);
        }

        [Fact]
        public void OnReleaseACopRaisesTheWantedLevelAndArmedOthersFight()
        {
            // Each call holds a fresh target carrying the given weapon, sets the wanted level,
            // releases the attack key and runs one frame. Earlier targets stay in World.Peds,
            // since the world is only cleared between tests.
            Func<PedType, Weapon, int, Ped> release = (type, weapon, wantedLevel) =>
            {
                Ped ped = Target(type);
                ped.Weapons.CurrentType = weapon;
                Main script = Hold(ped);
                Game.LocalPlayer.WantedLevel = wantedLevel;
                Game.HeldKeys.Clear();
                script.RunFrame();
                return ped;
            };
            Assert.Equal("flees from player", release(PedType.Cop, Weapon.Unarmed, 0).LastAction);
            Assert.Equal(3, Game.LocalPlayer.WantedLevel);
            Assert.Equal("fights player", release(PedType.Cop, Weapon.Pistol, 5).LastAction);
            Assert.Equal(5, Game.LocalPlayer.WantedLevel);
            Assert.Equal("fights player", release(PedType.GangKorean, Weapon.Pistol, 0).LastAction);
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void WalkingAwayOrTheHeldPersonDyingEndsTheWatch()
        {
            Ped ped = Target(PedType.CivMale);
            Main script = Hold(ped);
            // At (0, -11) the player is 15 units from the held person at (0, 4), which ends the
            // watch and lets that person get up.
            player.Position = new Vector3(0f, -11f, 0f);
            script.RunFrame();
            Assert.Equal("gets up", ped.LastAction);
            AssertWatchEnded(script);

            player.Position = new Vector3(0f, 0f, 0f);
            Ped dying = Target(PedType.CivMale);
            script = Hold(dying);
            // Once the held person is no longer alive and well, the watch ends without giving them
            // any new order, so GUN_RUN from the hold stays their last action.
            dying.isAliveAndWell = false;
            script.RunFrame();
            Assert.Equal("says GUN_RUN", dying.LastAction);
            AssertWatchEnded(script);
        }
    }
}
