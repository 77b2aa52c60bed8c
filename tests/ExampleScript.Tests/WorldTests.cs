/*
 * Tests one-shot world effects: spawning and spawn caps, effects on other peds, vehicles and
 * horses, and weapon and ammo grants. Each test uses its own Session, requests codes and asserts
 * Success or Retry. It then reads the world through World.GetAllPeds, World.GetAllVehicles or the
 * player's state, and counts lines in the Session's shown text. A Retry is expected whenever no
 * fitting target exists or the change would have no effect.
 */
using System.Linq;
using RDR2;
using RDR2.Math;
using RDR2.Native;
using Xunit;
using static ExampleScript.Tests.Session;

namespace ExampleScript.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Every ped except the player, in the order World.GetAllPeds returns; the tests index into
        /// this result and take Last, so they depend on that order.
        /// </summary>
        private static Ped[] Others()
        {
            return World.GetAllPeds().Where(p => !p.IsPlayer).ToArray();
        }

        [Fact]
        public void SpawnsAppearBesideThePlayer()
        {
            using Session s = new Session();

            Assert.Equal(Success, s.Request("spawnnpc"));
            Assert.Equal(Success, s.Request("spawncrowd"));
            Assert.Equal(Success, s.Request("ambush"));
            Assert.Equal(Success, s.Request("spawnhorse"));

            // The first three requests yield 17 humans and the horse comes last, making 18 in all.
            Ped[] spawned = Others();
            Assert.Equal(18, spawned.Length);
            // Every spawn must land between 2.9 and 3.1 from the player.
            Assert.All(spawned, p => Assert.InRange(p.Position.DistanceTo(s.Player.Position), 2.9f, 3.1f));
            Assert.All(spawned.Take(17), p => Assert.True(p.IsHuman));
            Assert.False(spawned[17].IsHuman);
            Assert.True(Function.Call<bool>(Hash.IS_MODEL_A_HORSE, spawned[17].Model.Hash));
            // Eight "fights Ped 1" lines are expected from these spawns.
            Assert.Equal(8, Count(s.Shown(), "fights Ped 1"));
        }

        [Fact]
        public void SpawnCapsDeleteTheOldest()
        {
            using Session s = new Session();

            // Seven crowds leave only 48 other peds, and the lowest remaining handle must be 10,
            // so the earliest peds are the ones removed.
            for (int i = 0; i < 7; i++)
                s.Request("spawncrowd");
            Assert.Equal(48, Others().Length);
            Assert.Equal(10, Others().Min(p => p.Handle));

            s.Act("mission");
            // All six vehicle requests succeed, yet only 5 vehicles remain and the lowest handle
            // is 59, so the first one is dropped.
            foreach (string code in new[] { "spawncar", "spawnballoon", "spawntrain", "spawncar", "spawncar", "spawncar" })
                Assert.Equal(Success, s.Request(code));
            Vehicle[] vehicles = World.GetAllVehicles();
            Assert.Equal(5, vehicles.Length);
            Assert.Equal(59, vehicles.Min(v => v.Handle));
        }

        [Fact]
        public void NpcEffectsNeedLivingHumansNear()
        {
            using Session s = new Session();
            // With no other peds present, each of these effects is refused.
            foreach (string code in new[] { "fightnpc", "killnpc", "launchnpc", "revivenpcs" })
                Assert.Equal(Retry, s.Request(code));
            s.Request("spawncrowd");
            // The spawn's output is read and discarded before the fight lines are counted.
            s.Shown();

            Assert.Equal(Success, s.Request("fightnpc"));
            Assert.Equal(1, Count(s.Shown(), "fights Ped 1"));
            Assert.Equal(Success, s.Request("fightnpcs"));
            Assert.Equal(8, Count(s.Shown(), "fights Ped 1"));
            Assert.Equal(Success, s.Request("launchnpc"));
            // launchnpc sets exactly one ped's vertical speed to 35; after launchnpcs, seven are
            // at 35 and none is outside 4 to 35.
            Assert.Single(Others(), p => p.Velocity.Z == 35f);
            Assert.Equal(Success, s.Request("launchnpcs"));
            Assert.Equal(7, Others().Count(p => p.Velocity.Z == 35f));
            Assert.All(Others(), p => Assert.InRange(p.Velocity.Z, 4f, 35f));
            Assert.Equal(Success, s.Request("killnpc"));
            Assert.Single(Others(), p => p.IsDead);
            Assert.Equal(Success, s.Request("killnpcs"));
            Assert.All(Others(), p => Assert.True(p.IsDead));
            // Once every other ped is dead, killnpc has no target and returns Retry.
            Assert.Equal(Retry, s.Request("killnpc"));
            Assert.Equal(Success, s.Request("revivenpcs"));
            Assert.All(Others(), p => Assert.Equal(p.MaxHealth, p.Health));
        }

        [Fact]
        public void WeaponsAreGivenOnceAndTheOneInHandTaken()
        {
            using Session s = new Session();
            WeaponCollection weapons = s.Player.Weapons;

            // The player already holds the revolver, so giving it again is refused; the same
            // applies to the pistol once given.
            Assert.Equal(Retry, s.Request("giverevolver"));
            foreach (string code in new[] { "givehatchet", "givepistol", "giverepeater", "giveshotgun", "givesniper", "giverifle", "givedynamite" })
                Assert.Equal(Success, s.Request(code));
            Assert.Equal(Retry, s.Request("givepistol"));
            // The given pistol comes with 36 rounds, and the weapon in hand stays the revolver.
            Assert.Equal(36, weapons[(uint)WeaponHash.Pistol].Ammo);
            Assert.Equal(WeaponHash.Revolver, weapons.Current.Hash);

            Assert.Equal(Success, s.Request("takeweapon"));
            Assert.False(weapons.HasWeapon((uint)WeaponHash.Revolver));
            Assert.Equal(WeaponHash.Unarmed, weapons.Current.Hash);
            // After the revolver is taken the player is unarmed, so another take and giveammo are
            // refused.
            Assert.Equal(Retry, s.Request("takeweapon"));
            Assert.Equal(Retry, s.Request("giveammo"));
        }

        [Fact]
        public void AmmoStaysWithinTheCapOfItsType()
        {
            using Session s = new Session();
            Weapon revolver = s.Player.Weapons.Current;

            // Worked values from 36: giveammo adds 10 to reach 46, fillammo sets 100, takeammo
            // removes 10 to reach 90 and emptyammo leaves 0.
            Assert.Equal(Success, s.Request("giveammo"));
            Assert.Equal(46, revolver.Ammo);
            Assert.Equal(Success, s.Request("fillammo"));
            Assert.Equal(100, revolver.Ammo);
            // At 100 both fills are refused, and at 0 both takes are refused.
            Assert.Equal(Retry, s.Request("fillammo"));
            Assert.Equal(Retry, s.Request("giveammo"));
            Assert.Equal(Success, s.Request("takeammo"));
            Assert.Equal(90, revolver.Ammo);
            Assert.Equal(Success, s.Request("emptyammo"));
            Assert.Equal(0, revolver.Ammo);
            Assert.Equal(Retry, s.Request("takeammo"));
            Assert.Equal(Retry, s.Request("emptyammo"));
        }

        [Fact]
        public void VehicleEffectsPassOverThePlayersAndTheNearest()
        {
            using Session s = new Session();
            Assert.Equal(Retry, s.Request("killcar"));
            Assert.Equal(Success, s.Request("spawncar"));
            Vehicle near = World.GetAllVehicles()[0];
            // Two more cars are placed at 30 and at -40 along Y, each farther than the spawned
            // car.
            Vehicle far = World.CreateVehicle((VehicleHash)3015988546u, new Vector3(0f, 30f, 0f), 0f);
            Vehicle other = World.CreateVehicle((VehicleHash)3015988546u, new Vector3(0f, -40f, 0f), 0f);

            // killcar is refused even with the two far cars present, while killcars kills both and
            // leaves the spawned car intact.
            Assert.Equal(Retry, s.Request("killcar"));
            Assert.Equal(Success, s.Request("killcars"));
            Assert.True(far.IsDead);
            Assert.True(other.IsDead);
            Assert.False(near.IsDead);
            Assert.Equal(Success, s.Request("repaircars"));
            Assert.True(far.IsDriveable);

            s.Act("car");
            // With the player in the spawned car, launchcar lifts only the car placed at 30 to 20,
            // and launchcars then lifts the one at -40.
            Assert.Equal(Success, s.Request("launchcar"));
            Assert.Equal(20f, far.Velocity.Z);
            Assert.Equal(0f, other.Velocity.Z);
            Assert.Equal(Success, s.Request("launchcars"));
            Assert.Equal(20f, other.Velocity.Z);
            // When no other car remains to launch, launchcars is refused, and the player's car
            // keeps zero vertical speed.
            Assert.Equal(Retry, s.Request("launchcars"));
            Assert.Equal(0f, near.Velocity.Z);
        }

        [Fact]
        public void PlayersCarIsBailedKilledAndRepaired()
        {
            using Session s = new Session();
            // With no car, all three player-car effects are refused.
            foreach (string code in new[] { "bailcar", "killpcar", "repairpcar" })
                Assert.Equal(Retry, s.Request(code));
            s.Request("spawncar");
            s.Act("car");
            Vehicle car = s.Player.CurrentVehicle;

            Assert.Equal(Success, s.Request("bailcar"));
            Assert.Null(s.Player.CurrentVehicle);
            s.Act("car");
            Assert.Equal(Success, s.Request("killpcar"));
            Assert.False(car.IsDriveable);
            s.Act("revive");
            // After the revive act, killpcar is refused on the car it already disabled, and
            // repairpcar makes that car driveable again.
            Assert.Equal(Retry, s.Request("killpcar"));
            Assert.Equal(Success, s.Request("repairpcar"));
            Assert.True(car.IsDriveable);
        }

        [Fact]
        public void HorseEffectsLeaveThePlayersOwnMountAlone()
        {
            using Session s = new Session();
            Assert.Equal(Retry, s.Request("bailhorse"));
            Assert.Equal(Retry, s.Request("agitate"));
            s.Request("spawnhorse");
            s.Act("horse");
            Ped own = s.Player.CurrentMount;

            // agitate targets the player's own mount, shown in the text as Ped 2.
            Assert.Equal(Success, s.Request("agitate"));
            Assert.Contains("SET_HORSE_GIVE_COMBAT_WARNING(Ped 2, False)", s.Shown());
            // While the player's mount is the only horse, killhorse and launchhorse are refused.
            Assert.Equal(Retry, s.Request("killhorse"));
            Assert.Equal(Success, s.Request("bailhorse"));
            Assert.False(s.Player.IsOnMount);
            Assert.Equal(Retry, s.Request("launchhorse"));

            s.Request("spawnhorse");
            Ped other = Others().Last();
            // The newly spawned horse is launched to a vertical speed of 40.
            Assert.Equal(Success, s.Request("launchhorse"));
            Assert.Equal(40f, other.Velocity.Z);
            Assert.Equal(Success, s.Request("launchhorses"));
            Assert.Equal(Success, s.Request("killhorse"));
            Assert.True(other.IsDead);
            // With the only other horse dead, killhorses is refused until revivehorses brings it
            // back.
            Assert.Equal(Retry, s.Request("killhorses"));
            Assert.Equal(Success, s.Request("revivehorses"));
            Assert.False(other.IsDead);
            Assert.Equal(Success, s.Request("killhorses"));
            Assert.True(other.IsDead);
            // The player's own mount stays alive through every horse effect.
            Assert.False(own.IsDead);
        }
    }
}
