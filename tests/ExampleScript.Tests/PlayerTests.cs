/*
 * These tests send the script's player and world effects through Session.Request and check the
 * outcome against the host's state. That state includes ped health and velocity, native values
 * read back with Function.Call, raw globals, and the native calls and subtitles the host prints.
 * Many cases expect Retry where the effect would change nothing, or where the player is rising, on
 * a mission or the weather is already set. Every test starts from ScriptHost.Reset, so the player
 * is the first entity, at the origin with handle 1.
 */
using System.Linq;
using System.Text.Json;
using RDR2;
using RDR2.Math;
using RDR2.Native;
using Xunit;
using static ExampleScript.Tests.Session;

namespace ExampleScript.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Reads an attribute core of the player by index. The InlineData below pairs 0, 1 and 2
        /// with the health, stamina and deadeye codes.
        /// </summary>
        private static int Core(int index)
        {
            return Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, index);
        }

        [Fact]
        public void HealthEffectsStopAtTheirLimits()
        {
            using Session s = new Session();

            // At start health is full at 600, so both heals are refused. Damage takes 60 (600 to
            // 540), and healplayer brings health back to 600.
            Assert.Equal(Retry, s.Request("healplayer"));
            Assert.Equal(Retry, s.Request("fullhealplayer"));
            Assert.Equal(Success, s.Request("damageplayer"));
            Assert.Equal(540, s.Player.Health);
            Assert.Equal(Success, s.Request("healplayer"));
            Assert.Equal(600, s.Player.Health);

            // killplayer leaves health at 100 here, not 0. From there damage goes to 40, a further
            // damage is refused, and fullhealplayer restores 600.
            Assert.Equal(Success, s.Request("killplayer"));
            Assert.Equal(100, s.Player.Health);
            Assert.Equal(Success, s.Request("damageplayer"));
            Assert.Equal(40, s.Player.Health);
            Assert.Equal(Retry, s.Request("damageplayer"));
            Assert.Equal(Success, s.Request("fullhealplayer"));
            Assert.Equal(600, s.Player.Health);
        }

        [Theory]
        [InlineData(0, "emptyhealthcore", "fillhealthcore")]
        [InlineData(1, "emptystaminacore", "fillstaminacore")]
        [InlineData(2, "emptydeadeyecore", "filldeadeyecore")]
        public void CoresEmptyAndFillOnce(int index, string empty, string fill)
        {
            using Session s = new Session();

            // Cores start at 100, so filling is refused until the core has been emptied. Each
            // direction succeeds only once in a row.
            Assert.Equal(Retry, s.Request(fill));
            Assert.Equal(Success, s.Request(empty));
            Assert.Equal(0, Core(index));
            Assert.Equal(Retry, s.Request(empty));
            Assert.Equal(Success, s.Request(fill));
            Assert.Equal(100, Core(index));
        }

        [Fact]
        public void MetersDrainAndChargeAndKeepTheirCores()
        {
            using Session s = new Session();
            // Empties the stamina core first, so that the checks on core 1 below show the meter
            // effects leave cores alone.
            s.Request("emptystaminacore");

            Assert.Equal(Success, s.Request("emptystamina"));
            Assert.Equal(Success, s.Request("fillstamina"));
            Assert.Equal(Success, s.Request("emptydeadeye"));
            Assert.Equal(Success, s.Request("filldeadeye"));

            string shown = s.Shown();
            // The host prints each native call with its arguments. The 1 and 0 are taken from
            // these expected strings.
            Assert.Contains("_DRAIN_PED_STAMINA(1, -100)", shown);
            Assert.Contains("_RESTORE_PED_STAMINA(1, 100)", shown);
            Assert.Contains("SPECIAL_ABILITY_DEPLETE_METER(0, 100, 0)", shown);
            Assert.Contains("SPECIAL_ABILITY_CHARGE_ABSOLUTE(0, 100, 0, 0, True)", shown);
            Assert.Equal(0, Core(1));
            Assert.Equal(100, Core(2));
        }

        [Fact]
        public void LaunchIsRefusedWhileRisingAndTakesTheVehicle()
        {
            using Session s = new Session();

            // launchplayer sets upward velocity to 35 and is refused while the player still rises.
            Assert.Equal(Success, s.Request("launchplayer"));
            Assert.Equal(35f, s.Player.Velocity.Z);
            Assert.Equal(Retry, s.Request("launchplayer"));
            // Each ScriptHost.Tick lowers rising velocity by 9.81 / Game.FPS, not below 0, so this
            // loop ends once the player has stopped rising.
            while (s.Player.Velocity.Z > 0f)
                s.Tick();
            Assert.Equal(Success, s.Request("megalaunchplayer"));
            Assert.Equal(100f, s.Player.Velocity.Z);
            Assert.Equal(Success, s.Request("ragdoll"));
            // Ped 1 is the player, the first entity after Reset.
            Assert.Contains("SET_PED_TO_RAGDOLL(Ped 1, 5000, 5000, 0, False, False, False)", s.Shown());

            // The car is 5 units away and the only vehicle, so Act("car") seats the player in it.
            // The launch must then move the car.
            Vehicle car = World.CreateVehicle((VehicleHash)3015988546u, new Vector3(0f, 5f, 0f), 0f);
            s.Act("car");
            Assert.Equal(Success, s.Request("launchplayer"));
            Assert.Equal(35f, car.Velocity.Z);
        }

        [Fact]
        public void WantedUpAndDownMoveTheWantedLevelBy5000()
        {
            using Session s = new Session();

            // Each wantedup adds 5000 to the value GET_PLAYER_WANTED_RIGHT returns: two give
            // 10000, and one wanteddown brings it back to 5000.
            Assert.Equal(Success, s.Request("wantedup"));
            Assert.Equal(Success, s.Request("wantedup"));
            Assert.Equal(10000, Function.Call<int>(Hash.GET_PLAYER_WANTED_RIGHT, Game.Player.Handle));
            Assert.Equal(Success, s.Request("wanteddown"));
            Assert.Equal(5000, Function.Call<int>(Hash.GET_PLAYER_WANTED_RIGHT, Game.Player.Handle));
        }

        [Theory]
        [InlineData("honorgood", 240)]
        [InlineData("honorneutral", 40)]
        [InlineData("honorbad", -240)]
        public unsafe void HonorWritesTheGlobals(string code, int honor)
        {
            using Session s = new Session();
            *(int*)Game.Globals[11170].MemoryAddress = 7;

            Assert.Equal(Success, s.Request(code));

            Assert.Equal(0, *(int*)Game.Globals[11170].MemoryAddress);
            Assert.Equal(honor, *(int*)Game.Globals[1347633].MemoryAddress);
        }

        [Fact]
        public void LooksChangeTheOutfitAndAddAHat()
        {
            using Session s = new Session();
            // Any of these nine component hashes counts as a hat.
            uint[] hats = { 0x2514B2B9, 0x05A94693, 0xB2A7CB98, 0x2968E73D, 0xAE8ACE4E, 0xD16013FC, 0x3D9CEC78, 0x5F74300A, 0x48760F4A };

            Assert.Equal(Success, s.Request("randclothes"));
            Assert.Equal(Success, s.Request("randhat"));

            uint outfit = Function.Call<uint>(Hash.GET_PED_OUTFIT_PRESET, s.Player.Handle);
            // The random outfit preset must lie in 0 to 57 and not be 14, 17, 25 or 28. After
            // randhat the player has exactly one component, and it is one of the hats.
            Assert.InRange(outfit, 0u, 57u);
            Assert.DoesNotContain(outfit, new uint[] { 14, 17, 25, 28 });
            Assert.Equal(1, Function.Call<int>(Hash.GET_NUM_COMPONENTS_IN_PED_MODEL_SETTING, s.Player.Handle));
            Assert.Contains(Function.Call<uint>(Hash.GET_COMPONENT_AT_INDEX, s.Player.Handle, 0), hats);
        }

        [Fact]
        public void ExplosionsKillWithinTheirRadius()
        {
            using Session s = new Session();
            // With the player at the origin, one ped is 14 units ahead and one 8 units aside.
            Ped ahead = World.CreatePed((PedHash)2555706118u, new Vector3(0f, 14f, 0f), 0f, true, true);
            Ped aside = World.CreatePed((PedHash)2555706118u, new Vector3(8f, 0f, 0f), 0f, true, true);

            Assert.Equal(Success, s.Request("lightning"));
            Assert.Contains("FORCE_LIGHTNING_FLASH(", s.Shown());
            // explode must kill the ped 14 units ahead while the player survives.
            Assert.Equal(Success, s.Request("explode"));
            Assert.True(ahead.IsDead);
            Assert.False(s.Player.IsDead);
            // explodeplayer must kill the player yet leave the ped 8 units away alive.
            Assert.Equal(Success, s.Request("explodeplayer"));

            Assert.True(Game.Player.IsDead);
            Assert.False(aside.IsDead);
        }

        [Fact]
        public void WeatherIsRefusedWhenAlreadySet()
        {
            using Session s = new Session();

            // The weather starts sunny, so sunny is refused. Any weather is refused while it is
            // current and allowed again after a change.
            Assert.Equal(Retry, s.Request("sunny"));
            Assert.Equal(Success, s.Request("rainy"));
            Assert.Equal(Retry, s.Request("rainy"));
            Assert.Equal(Success, s.Request("sandstorm"));
            Assert.Equal(Success, s.Request("rainy"));
        }

        [Fact]
        public void TeleportMovesTheMountAndIsRefusedOnAMission()
        {
            using Session s = new Session();

            Assert.Equal(Success, s.Request("tele_valentine"));
            // Positions print rounded to two decimals, so whole coordinates show as plain
            // integers.
            Assert.Equal("(-301, 790, 119)", s.Player.Position.ToString());

            // spawnhorse gives a living horse for Act("horse") to mount. The teleport must then
            // move the horse, and the rider ends at the same position.
            s.Request("spawnhorse");
            s.Act("horse");
            Ped horse = s.Player.CurrentMount;
            Assert.Equal(Success, s.Request("tele_blackwater"));
            Assert.Equal("(-799.86, -1299.97, 43.53)", horse.Position.ToString());
            Assert.Equal(horse.Position.ToString(), s.Player.Position.ToString());

            s.Act("mission");
            // With the mission flag set, teleports are refused.
            Assert.Equal(Retry, s.Request("tele_wallace"));
        }

        [Fact]
        public void MissionFlagSendsTheAvailabilityOfEachLimitedEffect()
        {
            using Session s = new Session();
            // The script reports these codes in this order. Expect pairs each code with the next
            // status message.
            string[] codes = {
                "tele_valentine", "tele_wallace", "tele_strawberry", "tele_denis", "tele_emerald", "tele_rhoads",
                "tele_vanhorn", "tele_annesburg", "tele_polter", "tele_blackwater", "tele_armadillo",
                "model_animal", "model_stranger", "model_gang"
            };
            void Expect(int status, JsonElement message)
            {
                foreach (string code in codes)
                {
                    Assert.Equal(code, message.GetProperty("code").GetString());
                    Assert.Equal(status, message.GetProperty("status").GetInt32());
                    // A further message is taken only before the last code, so that Expect never
                    // waits for a message that will not come.
                    message = code == codes[^1] ? message : s.NextStatus();
                }
            }

            s.TickUntil("Subtitle: Crowd Control Connected");
            s.Act("mission");
            JsonElement first = s.NextStatus();
            // The constructor's own report comes first when the connection was quicker than it.
            while (first.GetProperty("status").GetInt32() == Available)
                first = s.NextStatus();
            Expect(Unavailable, first);
            // Clearing the flag must bring the same codes back as Available, in the same order.
            s.Act("mission");
            Expect(Available, s.NextStatus());
        }

        [Fact]
        public void TestShowsTheCoordinatesAndVoiceSpeaks()
        {
            using Session s = new Session();

            Assert.Equal(Success, s.Request("test"));
            Assert.Equal(Success, s.Request("voice"));

            string shown = s.Shown();
            // The player is at the origin, so the test effect's subtitle shows all three
            // coordinates as 0. voice prints the speech native for handle 1 and the line with its
            // voice.
            Assert.Contains("Subtitle: X: 0 Y: 0 Z: 0", shown);
            Assert.Contains("PLAY_PED_AMBIENT_SPEECH_NATIVE(1, 0x", shown);
            Assert.Contains("Speech: ALERT_POSSIBLE_SUSPECT_MALE_01 in voice 0405_U_M_M_RhdSheriff_01", shown);
        }
    }
}
