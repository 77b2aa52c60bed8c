/*
 * Tests timed effects through a Session, and each test disposes its Session through a using block.
 * Begins starts an effect and checks the two replies that open its timer. The tests then tick,
 * read further messages, and check the player or the shown text while the effect runs and after
 * its Completed message. They also cover pausing, refusal of overlapping or conflicting effects,
 * and how a changed model is put back at timer end, after death or on disconnect.
 */
using System.Text.Json;
using RDR2;
using RDR2.Native;
using Xunit;
using static ExampleScript.Tests.Session;

namespace ExampleScript.Tests
{
    public class TimedTests
    {
        /// <summary>
        /// Model hash that the tests expect the player to have outside a model effect; it is only
        /// compared, never decoded.
        /// </summary>
        private const int playerModel = 0xB69710;

        /// <summary>
        /// Sends a code with a duration and expects exactly Success then Timed, in that order, both
        /// echoing the request id and the full duration as timeRemaining, so no time has run before
        /// the timer is announced.
        /// </summary>
        private static void Begins(Session s, string code, int duration)
        {
            int id = s.Send(code, duration: duration);
            foreach (int status in new[] { Success, Timed })
            {
                JsonElement message = s.Next();
                Assert.Equal(id, message.GetProperty("id").GetInt32());
                Assert.Equal(status, message.GetProperty("status").GetInt32());
                Assert.Equal(duration, message.GetProperty("timeRemaining").GetInt32());
            }
        }

        /// <summary>
        /// JsonElement.GetProperty throws KeyNotFoundException when a message has no status field,
        /// which fails the calling test.
        /// </summary>
        private static int Status(JsonElement message)
        {
            return message.GetProperty("status").GetInt32();
        }

        [Fact]
        public void OhkoHoldsHealthAtOneUntilCompleted()
        {
            using Session s = new Session();
            // The damage is requested before the timer starts, and the final check expects 540
            // once the effect has ended.
            s.Request("damageplayer");

            Begins(s, "ohko", 500);
            // One tick is enough for the running effect to hold health at 1.
            s.Tick();
            Assert.Equal(1, s.Player.Health);
            Assert.Equal(Completed, Status(s.Next()));

            // Health must no longer be held at 1 after the Completed message.
            Assert.Equal(540, s.Player.Health);
        }

        [Fact]
        public void TimerPausesWhileNotReadyAndRunsOnce()
        {
            using Session s = new Session();
            // 5000 is long enough that the timer cannot finish during the pause steps below.
            Begins(s, "ohko", 5000);

            // A second request for the same running effect is refused with Retry.
            Assert.Equal(Retry, s.Request("ohko"));
            // The same pause act toggles: the first call produces Paused and the second produces
            // Resumed.
            s.Act("pause");
            JsonElement paused = s.Next();
            // 100 ticks pass while paused; the equal timeRemaining values checked below show that
            // these ticks use up none of the timer.
            s.Tick(100);
            s.Act("pause");
            JsonElement resumed = s.Next();

            Assert.Equal(Paused, Status(paused));
            Assert.Equal(Resumed, Status(resumed));
            // Between 1 and 4999 means some time ran before the pause, but not all of it.
            Assert.InRange(paused.GetProperty("timeRemaining").GetInt32(), 1, 4999);
            Assert.Equal(paused.GetProperty("timeRemaining").GetInt32(), resumed.GetProperty("timeRemaining").GetInt32());
            Assert.Equal(Completed, Status(s.Next()));
        }

        [Theory]
        [InlineData("invin", "IsInvincible = True", "IsInvincible = False")]
        [InlineData("freeze", "Ped 1 FreezePosition = True", "Ped 1 FreezePosition = False")]
        [InlineData("drunk", "SET_PED_IS_DRUNK(1, True, 1)", "SET_PED_IS_DRUNK(1, False, 0)")]
        [InlineData("shake", "_ADD_CAM_SHAKE(\"REINFORCED_LASSO_STRUGGLE_SHAKE\", 2)", "_STOP_ALL_CAM_SHAKES(True)")]
        [InlineData("spin", "SET_GAMEPLAY_CAM_RELATIVE_HEADING(1, 1)", "SET_GAMEPLAY_CAM_RELATIVE_HEADING(2, 1)")]
        [InlineData("reload", "Ped 1 Revolver AmmoInClip = 1", null)]
        [InlineData("infstam", "_RESTORE_PED_STAMINA(1, 100)", null)]
        [InlineData("infdead", "SPECIAL_ABILITY_CHARGE_ABSOLUTE(0, 100, 0, 0, True)", null)]
        [InlineData("pacifist", "DisableFiringThisFrame(True)", null)]
        [InlineData("superjump", "SetSuperJumpThisFrame()", null)]
        public void TimedEffectActsUntilCompleted(string code, string during, string after)
        {
            using Session s = new Session();

            // Each row starts its effect for 300 and then expects Completed as the next message.
            Begins(s, code, 300);
            Assert.Equal(Completed, Status(s.Next()));

            // Shown returns the text gathered over the run, so both the during text and the after
            // text are searched in one string.
            string shown = s.Shown();
            Assert.Contains(during, shown);
            // A missing after text gives IndexOf -1 and fails; the after code is passed as the
            // failure message.
            if (after != null)
                Assert.True(shown.IndexOf(after) > shown.IndexOf(during), after);
        }

        [Fact]
        public void EffectsThatARunningTimerWouldUndoAreRefused()
        {
            using Session s = new Session();
            // Every timer runs for 60000, so all five stay active while the refusals below are
            // checked.
            foreach (string code in new[] { "ohko", "freeze", "infstam", "infdead", "drunk" })
                Begins(s, code, 60000);

            // Each code must be refused with Retry while those timers run.
            foreach (string code in new[] { "invin", "healplayer", "damageplayer", "killplayer", "launchplayer", "fillhealthcore", "emptystamina", "filldeadeye", "shake" })
                Assert.Equal(Retry, s.Request(code));
        }

        [Fact]
        public void InfiniteAmmoPutsBackSmallLossesOnly()
        {
            using Session s = new Session();
            Begins(s, "infammo", 2000);
            Weapon revolver = s.Player.Weapons.Current;

            // Worked losses: from 36 down to 34 is put back to 36; from 36 down to 30 stays at 30;
            // an empty weapon gets 1.
            revolver.Ammo = 34;
            s.Tick();
            Assert.Equal(36, revolver.Ammo);
            revolver.Ammo = 30;
            s.Tick();
            Assert.Equal(30, revolver.Ammo);
            revolver.Ammo = 0;
            s.Tick();
            Assert.Equal(1, revolver.Ammo);
        }

        [Fact]
        public void AnimalModelTakesTheWeaponsUntilItsTimerEnds()
        {
            using Session s = new Session();
            // The random outfit and hat are read before the model change so the end of the test
            // can check that the same values come back.
            s.Request("randclothes");
            s.Request("randhat");
            uint outfit = Function.Call<uint>(Hash.GET_PED_OUTFIT_PRESET, s.Player.Handle);
            uint hat = Function.Call<uint>(Hash.GET_COMPONENT_AT_INDEX, s.Player.Handle, 0);

            Begins(s, "model_animal", 3000);
            // The model swap takes effect on the tick after the timer begins.
            s.Tick();
            Assert.False(s.Player.IsHuman);
            int animal = s.Player.Model.Hash;
            Assert.Equal(Retry, s.Request("model_animal"));
            s.Tick();
            Assert.Equal(animal, s.Player.Model.Hash);
            // While the animal model is on, the player is unarmed and giveammo is refused.
            Assert.Equal(WeaponHash.Unarmed, s.Player.Weapons.Current.Hash);
            Assert.Equal(Retry, s.Request("giveammo"));
            Assert.Equal(Completed, Status(s.Next()));
            // The tick after Completed restores the model, the revolver with 36 rounds and 6 in
            // the clip, and the recorded outfit and hat.
            s.Tick();

            Assert.Equal(playerModel, s.Player.Model.Hash);
            Weapon revolver = s.Player.Weapons.Current;
            Assert.Equal(WeaponHash.Revolver, revolver.Hash);
            Assert.Equal(36, revolver.Ammo);
            Assert.Equal(6, revolver.AmmoInClip);
            Assert.Equal(outfit, Function.Call<uint>(Hash.GET_PED_OUTFIT_PRESET, s.Player.Handle));
            Assert.Equal(hat, Function.Call<uint>(Hash.GET_COMPONENT_AT_INDEX, s.Player.Handle, 0));
        }

        [Fact]
        public void DeathRevertsAChangedModel130TicksIn()
        {
            using Session s = new Session();
            s.Request("spawncar");
            s.Act("car");
            // A model change is refused while the player is in a car, so the player exits before
            // the real request.
            Assert.Equal(Retry, s.Request("model_stranger"));
            s.Act("exit");

            Begins(s, "model_stranger", 60000);
            s.Tick();
            Assert.NotEqual(playerModel, s.Player.Model.Hash);
            s.Act("die");
            // Worked count: the death act, then 129 ticks, leaves the changed model; the 130th
            // tick reverts it.
            s.Tick(129);
            Assert.NotEqual(playerModel, s.Player.Model.Hash);
            s.Tick();

            Assert.Equal(playerModel, s.Player.Model.Hash);
        }

        [Fact]
        public void DisconnectRevertsAChangedModelAtOnce()
        {
            using Session s = new Session();
            Begins(s, "model_animal", 60000);
            s.Tick();
            Assert.False(s.Player.IsHuman);

            // Closing the service while the timer still has most of its 60000 left must revert the
            // model and hand back the revolver without waiting for Completed.
            s.Service.Close();
            s.TickUntil("Subtitle: Disconnected from Crowd Control");

            Assert.Equal(playerModel, s.Player.Model.Hash);
            Assert.Equal(WeaponHash.Revolver, s.Player.Weapons.Current.Hash);
        }
    }
}
