/*
 * Turns remote effect requests into actions in the game, running as a script loaded by the game's
 * .NET script host. The constructor maps request codes to static handlers on a ControlClient.
 * Every tick, OnTick watches the mission and connection flags, applies any pending player-model
 * swap, and on every tenth frame runs the client cycle and answers one queued request through
 * RequestCycle. Handlers reply with success or retry, or with a timed status after registering a
 * TimerEntry. ProcessTimed counts these entries down in frames, calling RunTimed each tick and
 * EndTimed on expiry. Static fields carry the shared state between handlers and ticks.
 */
using RDR2;
using RDR2.Math;
using RDR2.Native;
using RDR2.UI;
using System;
using System.Collections.Generic;
using System.IO;
using ControlValley;

namespace ExampleScript
{
    /// <summary>
    /// Holds all effect handlers as static methods, so they share the static fields at the end of
    /// the class; only the client reference and the event wiring belong to the instance.
    /// </summary>
    public class Main : Script
    {
        /// <summary>
        /// Created in the constructor and set to null by OnShutdown; the tick and RequestCycle test
        /// it for null before driving it.
        /// </summary>
        private ControlClient client = null;
        private TextElement testText = null;

        /// <summary>
        /// Wires the tick and abort events, fills the code-to-handler map, runs one network cycle
        /// and reports the current availability of mission-limited effects.
        /// </summary>
        public Main()
        {
            client = new ControlClient();

            // On abort the client is stopped, so no further requests are read once the script is
            // unloaded.
            Aborted += OnShutdown;
            Tick += OnTick;

            // Each key is the request code looked up in RequestCycle. Several codes share one
            // handler (Teleport, Weather, ChangeModel), and that handler then branches on
            // req.code, so a new code of that kind needs both an entry here and a case in the
            // handler. A code with no entry makes the lookup throw, and RequestCycle answers it
            // with a failure.
            client.Delegate = new Dictionary<string, CrowdDelegate>
            {
                ["givemoney"] = GiveMoney,
                ["takemoney"] = TakeMoney,
                ["givexmoney"] = GiveXMoney,
                ["takexmoney"] = TakeXMoney,
                ["healplayer"] = HealPlayer,
                ["damageplayer"] = DamagePlayer,
                ["fullhealplayer"] = FullHealPlayer,
                ["killplayer"] = KillPlayer,
                ["fillhealthcore"] = FillHealthCore,
                ["emptyhealthcore"] = EmptyHealthCore,
                ["fillstamina"] = FillStamina,
                ["emptystamina"] = EmptyStamina,
                ["fillstaminacore"] = FillStaminaCore,
                ["emptystaminacore"] = EmptyStaminaCore,
                ["filldeadeye"] = FillDeadeye,
                ["emptydeadeye"] = EmptyDeadeye,
                ["filldeadeyecore"] = FillDeadeyeCore,
                ["emptydeadeyecore"] = EmptyDeadeyeCore,
                ["launchplayer"] = LaunchPlayer,
                ["megalaunchplayer"] = MegaLaunchPlayer,
                ["wantedup"] = WantedUp,
                ["wanteddown"] = WantedDown,
                ["honorgood"] = HonorGood,
                ["honorneutral"] = HonorNeutral,
                ["honorbad"] = HonorBad,
                ["randclothes"] = RandomClothes,
                ["randhat"] = RandomHat,
                ["explode"] = Explode,
                ["explodeplayer"] = ExplodePlayer,
                ["spawnnpc"] = SpawnNPC,
                ["spawncrowd"] = SpawnCrowd,
                ["ambush"] = Ambush,
                ["fightnpc"] = FightNPC,
                ["fightnpcs"] = FightNPCs,
                ["killnpc"] = KillNPC,
                ["killnpcs"] = KillNPCs,
                ["launchnpc"] = LaunchNPC,
                ["launchnpcs"] = LaunchNPCs,
                ["revivenpcs"] = ReviveNPCs,
                ["givehatchet"] = GiveHatchet,
                ["givepistol"] = GivePistol,
                ["giverevolver"] = GiveRevolver,
                ["giverepeater"] = GiveRepeater,
                ["giveshotgun"] = GiveShotgun,
                ["givesniper"] = GiveSniper,
                ["giverifle"] = GiveRifle,
                ["givedynamite"] = GiveDynamite,
                ["takeweapon"] = TakeWeapon,
                ["giveammo"] = GiveAmmo,
                ["takeammo"] = TakeAmmo,
                ["fillammo"] = FillAmmo,
                ["emptyammo"] = EmptyAmmo,
                ["bailcar"] = BailCar,
                ["spawncar"] = SpawnCar,
                ["spawnballoon"] = SpawnBalloon,
                ["spawntrain"] = SpawnTrain,
                ["killcar"] = KillCar,
                ["killpcar"] = KillPlayerCar,
                ["killcars"] = KillCars,
                ["launchcar"] = LaunchCar,
                ["launchcars"] = LaunchCars,
                ["repairpcar"] = RepairPlayerCar,
                ["repaircars"] = RepairCars,
                ["bailhorse"] = BailHorse,
                ["agitate"] = Agitate,
                ["spawnhorse"] = SpawnHorse,
                ["killhorse"] = KillHorse,
                ["killhorses"] = KillHorses,
                ["launchhorse"] = LaunchHorse,
                ["launchhorses"] = LaunchHorses,
                ["revivehorses"] = ReviveHorses,
                ["tele_valentine"] = Teleport,
                ["tele_wallace"] = Teleport,
                ["tele_strawberry"] = Teleport,
                ["tele_denis"] = Teleport,
                ["tele_emerald"] = Teleport,
                ["tele_rhoads"] = Teleport,
                ["tele_vanhorn"] = Teleport,
                ["tele_annesburg"] = Teleport,
                ["tele_polter"] = Teleport,
                ["tele_blackwater"] = Teleport,
                ["tele_armadillo"] = Teleport,
                ["ohko"] = OHKO,
                ["invin"] = Invin,
                ["freeze"] = Freeze,
                ["drunk"] = Drunk,
                ["spin"] = Spin,
                ["shake"] = Shake,
                ["infammo"] = InfAmmo,
                ["reload"] = Reload,
                ["infstam"] = InfStam,
                ["infdead"] = InfDead,
                ["pacifist"] = Pacifist,
                ["superjump"] = SuperJump,
                ["lightning"] = Lightning,
                ["sunny"] = Weather,
                ["foggy"] = Weather,
                ["cloudy"] = Weather,
                ["rainy"] = Weather,
                ["snowy"] = Weather,
                ["blizzard"] = Weather,
                ["thunderstorm"] = Weather,
                ["sandstorm"] = Weather,
                ["model_animal"] = ChangeModel,
                ["model_stranger"] = ChangeModel,
                ["model_gang"] = ChangeModel,
                ["ragdoll"] = Ragdoll,
                ["test"] = SendMSG,
                ["voice"] = PlayVoice,
            };

            // Runs once here before any tick; OnTick later repeats ClientCycle, not this call.
            client.NetworkCycle();

            // Sends the initial availability of mission-limited effects. After this, OnTick
            // resends when the flag changes, and on connecting during a mission.
            ismission = Game.MissionFlag;
            UpdateMissionEffects();
        }

        /// <summary>
        /// Called every frame. The order is mission flag, connection messages, death handling,
        /// model swap, request handling on every tenth frame, then timers, and one try block covers
        /// everything after the mission check.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // Counts ticks only so that the modulo test further down can spread request handling
            // over frames.
            frame++;

            // The cached flag is compared so availability messages go out only when the mission
            // state flips, not on every tick.
            if (Game.MissionFlag != ismission)
            {
                ismission = Game.MissionFlag;
                UpdateMissionEffects();
            }

            try
            {
                // The client raises this flag; the subtitle shows once and the flag is cleared so
                // it does not repeat.
                if (client.connectmsg)
                {
                    Screen.ShowSubtitle("Crowd Control Connected");
                    client.connectmsg = false;
                    // The constructor's report is lost when it runs before the connection, so a
                    // mission that is already on is reported now.
                    if (ismission)
                        UpdateMissionEffects();
                }
                // On disconnect a changed model is reverted at once. playermodel becomes the
                // target and its load is requested, and the swap block below applies it once
                // loading completes.
                if (client.disconnectmsg)
                {
                    Screen.ShowSubtitle("Disconnected from Crowd Control");
                    client.disconnectmsg = false;
                    if (modelchange)
                    {
                        targetmodel = playermodel;
                        modelchange = false;
                        targetanimal = false;
                        Function.Call(Hash.REQUEST_MODEL, (uint)playermodel.Hash, true);
                    }
                }
                // Any pending text from the client is shown once as a subtitle and then cleared.
                if (client.message != "")
                {
                    Screen.ShowSubtitle(client.message);
                    client.message = "";
                }

                // Death and arrest are handled alike. deadframe counts consecutive ticks in either
                // state and is reset by the first tick in neither.
                if (Game.Player.IsDead || Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true))
                {
                    deadframe++;

                    // On the first dead tick the original model is only requested, so it has time
                    // to load before the revert is queued.
                    if (deadframe == 1 && modelchange)
                    {
                        Function.Call(Hash.REQUEST_MODEL, (uint)playermodel.Hash, true);
                    }

                    // After 130 dead ticks (about two seconds at 60 FPS) the revert is queued.
                    // modelchange becomes false here, so later dead ticks do not queue it again.
                    if (deadframe >= 130 && modelchange)
                    {
                        targetmodel = playermodel;
                        modelchange = false;
                        targetanimal = false;
                    }
                }
                else
                {
                    deadframe = 0;
                }

                // A swap waits until the player is on foot. ChangeModel refuses under the same
                // conditions, and if the player mounts while a swap is pending, it simply waits.
                if (targetmodel != null && Game.Player.Character.CurrentVehicle == null && !Game.Player.Character.IsOnMount)
                {
                    // Each path that sets targetmodel first issues REQUEST_MODEL, and this check
                    // waits for that load to finish before swapping.
                    if (targetmodel.IsLoaded)
                    {
                        // Weapons are saved while the character is still human, before
                        // SET_PLAYER_MODEL replaces it.
                        if (targetanimal && !isanimal)
                        {
                            isanimal = true;
                            SaveWeapons();
                        }

                        Function.Call(Hash.SET_PLAYER_MODEL, Game.Player.Handle, targetmodel.Hash, true);

                        // Writes the new model hash into two game global slots. The pointers are
                        // ulong*, so +39 moves 39 eight-byte slots (312 bytes) and +2 moves 16
                        // bytes, and the int hash is sign-extended when stored as long. G[35]
                        // receives the ped handle both before and after the writes.
                        unsafe
                        {
                            GlobalCollection G = Game.Globals;
                            G[35].SetInt(Game.Player.Character.Handle);

                            ulong* modelGlobal = G[40].MemoryAddress + 39;
                            ulong* modelGlobalMirror = G[1935630].MemoryAddress + 2;
                            *(long*)modelGlobal = targetmodel.Hash;
                            *(long*)modelGlobalMirror = targetmodel.Hash;

                            G[35].SetInt(Game.Player.Character.Handle);
                        }

                        // Runs after the model and globals are set, so the outfit is applied to
                        // the new model.
                        Function.Call(Hash.SET_MODEL_AND_IMMEDIATELY_RETRY_APPLYING_PED_OUTFIT, Game.Player.Character.Handle, true, true);
                        // This native is called by its raw hash value cast to Hash, with the
                        // player's ped handle.
                        Function.Call(unchecked((Hash)0xFBFC4473F66CE344), Game.Player.Character.Handle, true);

                        // 11966224 and 225514697 are the same values as 0xB69710 and 0xD7114C9 in
                        // ChangeModel. A swap to any other model sets modelchange, so death and
                        // disconnect know to revert it. A swap back to one of these two restores
                        // what SavePlayerAttributes stored.
                        if (targetmodel.Hash != 11966224 && targetmodel.Hash != 225514697)
                        {
                            modelchange = true;
                        }
                        else
                        {
                            RestorePlayerAttributes();
                        }

                        // Going from animal to human clears isanimal before RestoreWeapons, so
                        // equipped entries are equipped again. In every other case isanimal simply
                        // takes the target's value: human to animal leaves it true, set above.
                        if (!targetanimal && isanimal)
                        {
                            isanimal = false;
                            RestoreWeapons();
                        }
                        else
                            isanimal = targetanimal;

                        // The model is released and the target cleared, so this block runs once
                        // for each requested change.
                        targetmodel.MarkAsNoLongerNeeded();
                        targetmodel = null;
                        Function.Call(Hash.APPLY_SKIN_TO_PED, Game.Player.Character.Handle, true);
                    }
                }

                // Requests are handled on one tick in ten, one request per pass. At 60 FPS that is
                // six requests a second at most.
                if (frame % 10 == 0)
                {
                    if (client != null)
                    {
                        client.ClientCycle();
                        RequestCycle();
                    }
                }

                // Timers advance every tick, which is why timer durations are kept in frames.
                ProcessTimed();
            }
            catch (Exception ex)
            {
                // Any exception ends this tick's work, including ProcessTimed, and is written to
                // the log; the next tick starts over.
                Log(ex.ToString());
            }
        }

        /// <summary>
        /// Stops the client and drops the reference, so the null checks elsewhere skip client work
        /// after shutdown.
        /// </summary>
        private void OnShutdown(object sender, EventArgs e)
        {
            if (client != null)
            {
                client.Stop();
                client = null;
            }
        }

        /// <summary>
        /// Appends one line with the local time to a file in the process's working directory,
        /// opening and closing the file on each call. I/O errors propagate to the caller.
        /// </summary>
        public static void Log(object message)
        {
            File.AppendAllText("MyModLogFile.log", DateTime.Now + " : " + message + Environment.NewLine);
        }

        /// <summary>
        /// Used by RequestCycle to answer retry and by ProcessTimed to pause timers. Lacking
        /// control counts as not ready only when on foot, so riding in a vehicle still counts as
        /// ready.
        /// </summary>
        public static bool isReady()
        {
            if (Game.IsPaused)
                return false;

            if (Game.IsLoading)
                return false;

            if (!Game.Player.CanControlCharacter && Game.Player.Character.CurrentVehicle == null)
                return false;

            if (Game.Player.IsDead)
                return false;

            return true;
        }

        /// <summary>
        /// Answers one request per call. A request arriving while the game is not ready gets a
        /// retry, a handler's exception becomes a failure, and any other exception stops the
        /// client.
        /// </summary>
        public void RequestCycle()
        {
            try
            {
                // An empty queue makes this a no-op, so calling it on every tenth frame costs
                // nothing when idle.
                if (client == null || client.Requests.Count == 0) return;

                // The request leaves the queue before the readiness test, so a not-ready request
                // is not kept here. The retry response leaves it to the remote side to send it
                // again.
                CrowdRequest req = client.Requests.Dequeue();
                
                string code = req.GetReqCode();
                Log("Request for " + code);
                if (!isReady())
                {
                    CrowdResponse r = new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, "", 0);
                    r.Send(ControlClient.Socket);

                    return;
                }

                try
                {
                    // The dictionary indexer throws for an unmapped code, and a handler can throw
                    // too (Int32.Parse in GiveXMoney, for one). Both reach the catch below.
                    CrowdResponse response = client.Delegate[code](client, req);
                    if (response == null)
                    {
                        CrowdResponse r = new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Request error for '" + code + "'", 0);
                        r.Send(ControlClient.Socket);
                    }

                    response.Send(ControlClient.Socket);
                }
                catch (System.Exception)
                {
                    // The failure text names the code, so the remote side can tell which effect
                    // broke.
                    CrowdResponse r = new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Request error for '" + code + "'", 0);
                    r.Send(ControlClient.Socket);
                }
            }
            catch (System.Exception)
            {
                // Reached only when something outside the handler call fails, such as dequeuing or
                // sending a retry; the whole client is stopped.
                client.Stop();
            }
        }

        /// <summary>
        /// Makes no game change; it shows the player's current X, Y and Z as a subtitle and always
        /// returns success.
        /// </summary>
        public static CrowdResponse SendMSG(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            string str = $"X: {Game.Player.Character.Position.X} Y: {Game.Player.Character.Position.Y} Z: {Game.Player.Character.Position.Z}";
            Screen.ShowSubtitle(str);
            
            return new CrowdResponse(req.GetReqID(), resp, message);
        }
        
        /// <summary>
        /// Always reports success; the native call puts the player's ped into ragdoll.
        /// </summary>
        public static CrowdResponse Ragdoll(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            Function.Call(Hash.SET_PED_TO_RAGDOLL, Game.Player.Character, 5000, 5000, 0, false, false, false);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Adds a fixed 100 with no upper check, then shows a subtitle and writes a log line.
        /// </summary>
        public static CrowdResponse GiveMoney(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            int amount = 100;

            Player.Money += amount;

            Screen.ShowSubtitle("Giving Money");
            Log("Giving Money");
            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Uses the same scale as GiveMoney, 100 per unit: quantity 3 adds 300.
        /// </summary>
        public static CrowdResponse GiveXMoney(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            int amount = 0;

            string code = req.GetReqCode();

            // A code with an underscore takes the text after the first underscore as the unit
            // count. A suffix of 5 gives 500, and a suffix that is not a number makes Int32.Parse
            // throw, which RequestCycle answers with a failure.
            if (code.Contains("_"))
            {
                code = code.Split('_')[1];
                amount = Int32.Parse(code) * 100;
            }
            else
            {
                amount = req.quantity * 100;
            }

            // A quantity of zero or below changes nothing and asks for a retry.
            if (amount <= 0)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Player.Money += amount;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Refuses rather than going negative: with a balance of 50, taking 100 returns retry and
        /// the money is untouched.
        /// </summary>
        public static CrowdResponse TakeMoney(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            int amount = 100;

            if (Player.Money >= amount)
                Player.Money -= amount;
            else
                resp = CrowdResponse.Status.STATUS_RETRY;


            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Quantity 2 means 200. With a balance of 150 the check below gives retry; with 250 the
        /// balance drops to 50.
        /// </summary>
        public static CrowdResponse TakeXMoney(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            int amount = 0;

            string code = req.GetReqCode();

            if (code.Contains("_"))
            {
                code = code.Split('_')[1];
                amount = Int32.Parse(code) * 100;
            }
            else
            {
                amount = req.quantity * 100;
            }

            if (amount <= 0 || amount > Player.Money)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Player.Money -= amount;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Heals a tenth of maximum health, clamped to the maximum, and retries when already full.
        /// </summary>
        public static CrowdResponse HealPlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // ohko pins health at 1 every tick and restores a stored value at its end, and invin
            // has its own timer, so a heal during either is refused.
            if (GetTimed("ohko") != null || GetTimed("invin") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            if (Game.Player.Character.Health < Game.Player.Character.MaxHealth)
            {
                int health = Game.Player.Character.Health;

                // With MaxHealth 150 and Health 140: 140 + 15 = 155, clamped to 150.
                health += (Game.Player.Character.MaxHealth / 10);

                if (health > Game.Player.Character.MaxHealth)
                    health = Game.Player.Character.MaxHealth;

                Game.Player.Character.Health = health;
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Core index 0 is the one the health-core effects read and write. A core already at 0
        /// retries, so a repeat request does nothing.
        /// </summary>
        public static CrowdResponse EmptyHealthCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 0);

            if (val == 0)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 0, 0);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse FillHealthCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 0);

            // A core already at 100 retries instead of writing the same value.
            if (val == 100)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 0, 100);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Has no full-bar check, so it succeeds whenever the infstam timer is not running.
        /// </summary>
        public static CrowdResponse FillStamina(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // While infstam runs, RunTimed refills stamina every tick anyway, so stamina effects
            // are refused.
            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            Function.Call(Hash._RESTORE_PED_STAMINA, Game.Player.Character.Handle, 100f);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse EmptyStamina(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            // Core index 1 is read before the drain and written back after, so only the stamina
            // bar empties while the core keeps its value.
            int oldstam = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1);

            Function.Call(Hash._DRAIN_PED_STAMINA, Game.Player.Character.Handle, -100f);
            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1, oldstam);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Stamina core counterpart of the health-core effects, on index 1: retry at 0, otherwise
        /// set to 0.
        /// </summary>
        public static CrowdResponse EmptyStaminaCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1);

            if (val == 0)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1, 0);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Retry at 100, otherwise set core index 1 to 100.
        /// </summary>
        public static CrowdResponse FillStaminaCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1);

            if (val == 100)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 1, 100);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Charges the dead-eye meter to 100 and always succeeds unless infdead runs, since that
        /// timer charges it each tick.
        /// </summary>
        public static CrowdResponse FillDeadeye(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infdead") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            Function.Call(Hash.SPECIAL_ABILITY_CHARGE_ABSOLUTE, Game.Player.Handle, 100f, 0, 0, true);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse EmptyDeadeye(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infdead") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            // Same pattern as EmptyStamina on core index 2: the core is saved, the meter drained,
            // and the core written back.
            int oldded = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2);

            Function.Call(Hash.SPECIAL_ABILITY_DEPLETE_METER, Game.Player.Handle, 100f, 0);
            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2, oldded);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Dead-eye core on index 2: retry at 0, otherwise set to 0.
        /// </summary>
        public static CrowdResponse EmptyDeadeyeCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2);

            if (val == 0)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2, 0);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Retry at 100, otherwise set core index 2 to 100.
        /// </summary>
        public static CrowdResponse FillDeadeyeCore(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("infstam") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            int val = Function.Call<int>(Hash.GET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2);

            if (val == 100)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash.SET_ATTRIBUTE_CORE_VALUE, Game.Player.Character.Handle, 2, 100);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Takes a tenth of maximum health as damage and never kills.
        /// </summary>
        public static CrowdResponse DamagePlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("ohko") != null || GetTimed("invin") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            // Needs health above a tenth of the maximum. With MaxHealth 150, health 20 passes and
            // health 15 gives retry.
            if (Game.Player.Character.Health > (Game.Player.Character.MaxHealth / 10))
            {
                int health = Game.Player.Character.Health;

                health -= (Game.Player.Character.MaxHealth / 10);

                if (health < 1)
                    health = 1;

                // Damage equals current health minus the target: 20 - (20 - 15) leaves 5, so
                // ApplyDamage receives 15.
                Game.Player.Character.ApplyDamage(Game.Player.Character.Health - health);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Sets health to the maximum; retries when already full or while ohko or invin is running.
        /// </summary>
        public static CrowdResponse FullHealPlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("ohko") != null || GetTimed("invin") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            if (Game.Player.Character.Health < Game.Player.Character.MaxHealth)
            {
                Game.Player.Character.Health = Game.Player.Character.MaxHealth;
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Applies a fixed 500 damage, refused while ohko or invin is running.
        /// </summary>
        public static CrowdResponse KillPlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("ohko") != null || GetTimed("invin") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            Game.Player.Character.ApplyDamage(500);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse LaunchPlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // While frozen, RunTimed re-applies FreezePosition every tick, so a launch is refused.
            if (GetTimed("freeze") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);
            
            // A player in a vehicle gets the force applied to the vehicle rather than the ped.
            if (Game.Player.Character.CurrentVehicle != null)
            {
                // An upward speed above 5 means a launch is already under way, so the request
                // retries instead of stacking forces.
                if (Game.Player.Character.CurrentVehicle.Velocity.Z <= 5f)
                {
                    Game.Player.Character.CurrentVehicle.ApplyForce(new Vector3(0f, 0f, 35f));
                }
                else
                    resp = CrowdResponse.Status.STATUS_RETRY;
            }
            else
            {
                if (Game.Player.Character.Velocity.Z <= 5f)
                {
                    Game.Player.Character.ApplyForce(new Vector3(0f, 0f, 35f));
                }
                else
                    resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Same checks as LaunchPlayer; on foot the upward force is 100, in a vehicle 25.
        /// </summary>
        public static CrowdResponse MegaLaunchPlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (GetTimed("freeze") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            if (Game.Player.Character.CurrentVehicle != null)
            {
                if (Game.Player.Character.CurrentVehicle.Velocity.Z <= 5f)
                {
                    Game.Player.Character.CurrentVehicle.ApplyForce(new Vector3(0f, 0f, 25f));
                }
                else
                    resp = CrowdResponse.Status.STATUS_RETRY;
            }
            else
            {
                if (Game.Player.Character.Velocity.Z <= 5f)
                {
                    Game.Player.Character.ApplyForce(new Vector3(0f, 0f, 100f));
                }
                else
                    resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse ExplodePlayer(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // The explosion is centred on the player's position; the type and the two size
            // arguments are passed as-is.
            World.AddExplosion(Game.Player.Character.Position, 0, 5.0f, 5.0f);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse Explode(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // The forward vector is normalized, so the blast lands 15 units ahead whatever length
            // the vector had.
            World.AddExplosion(Game.Player.Character.Position + Game.Player.Character.ForwardVector.Normalized * 15f, 0, 5.0f, 5.0f);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnNPC(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Eleven model hashes. SpawnCrowd and Ambush hold the same list, so an edit must be
            // made in all three.
            PedHash[] spawns = {
                (PedHash)2555706118u, (PedHash)785262586u, (PedHash)1778509231u, (PedHash)1759076651u,
                (PedHash)1588546775u, (PedHash)2039554428u, (PedHash)4231829810u, (PedHash)2560739336u,
                (PedHash)653445543u, (PedHash)2913723788u, (PedHash)4133939335u
            };

            // rnd.Next(11) yields 0 to 10, so every entry can be picked.
            PedHash model = spawns[rnd.Next(spawns.Length)];

            // Spawns 3 units ahead of the player; the ped is then set to wander.
            Ped spawned = World.CreatePed(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 3f), 0f, true, true);
            spawned.Task.WanderAround();

            // Each spawned ped is tracked, so after 48 the oldest is deleted.
            AddSpawn(spawned);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnCrowd(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            PedHash[] spawns = {
                (PedHash)2555706118u, (PedHash)785262586u, (PedHash)1778509231u, (PedHash)1759076651u,
                (PedHash)1588546775u, (PedHash)2039554428u, (PedHash)4231829810u, (PedHash)2560739336u,
                (PedHash)653445543u, (PedHash)2913723788u, (PedHash)4133939335u
            };
            
            // Eight peds, each at a random point within 3 units of the player, each tracked by
            // AddSpawn.
            for (int i = 0; i < 8; i++)
            {
                PedHash model = spawns[rnd.Next(spawns.Length)];
                Ped spawned = World.CreatePed(model, Game.Player.Character.Position.Around(3f), 0f, true, true);
                spawned.Task.WanderAround();

                AddSpawn(spawned);
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse Ambush(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            PedHash[] spawns = {
                (PedHash)2555706118u, (PedHash)785262586u, (PedHash)1778509231u, (PedHash)1759076651u,
                (PedHash)1588546775u, (PedHash)2039554428u, (PedHash)4231829810u, (PedHash)2560739336u,
                (PedHash)653445543u, (PedHash)2913723788u, (PedHash)4133939335u
            };

            // Eight hostile peds around the player. Each gets combat attributes 5 and 46 and is
            // then set to fight the player.
            for (int i = 0; i < 8; i++)
            {
                PedHash enemy = spawns[rnd.Next(spawns.Length)];
                Ped spawned = World.CreatePed(enemy, Game.Player.Character.Position.Around(3f), 0f, true, true);

                Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                            spawned.Handle,
                            5,
                            true);
                Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                            spawned.Handle,
                            46,
                            true);
                // Existing tasks are cleared first, so the fight task replaces them rather than
                // waiting behind them.
                spawned.Task.ClearAll();
                spawned.Task.FightAgainst(Game.Player.Character);

                AddSpawn(spawned);
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse FightNPC(ControlClient client, CrowdRequest req)
        {
            // Starts as retry, so an area with no matching ped answers retry.
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        // A target must be human, not a player, alive, outside the fight
                        // relationship group and closer than 25 units.
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.RelationshipGroup != fight && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                            element.Handle,
                            5,
                            true);
                            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                                element.Handle,
                                46,
                                true);

                            element.Task.ClearAll();
                            element.Task.FightAgainst(Game.Player.Character);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                            // Stops at the first match in GetAllPeds order, so which ped fights is
                            // decided by that order.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Same filter as FightNPC, but every match turns hostile; success if at least one did.
        /// </summary>
        public static CrowdResponse FightNPCs(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.RelationshipGroup != fight && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                            element.Handle,
                            5,
                            true);
                            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES,
                                element.Handle,
                                46,
                                true);

                            element.Task.ClearAll();
                            element.Task.FightAgainst(Game.Player.Character);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse LaunchNPC(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        // Takes a living human non-player on foot within 25 units whose upward
                        // speed is below 4, so a ped already in the air is skipped.
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.Velocity.Z < 4f && element.CurrentVehicle == null && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            element.ApplyForce(new Vector3(0f, 0f, 35f));
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Same filter as LaunchNPC with the same force of 35, applied to every match.
        /// </summary>
        public static CrowdResponse LaunchNPCs(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.Velocity.Z < 4f && element.CurrentVehicle == null && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            element.ApplyForce(new Vector3(0f, 0f, 35f));
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Applies 500 damage to the first living human non-player within 25 units.
        /// </summary>
        public static CrowdResponse KillNPC(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            element.ApplyDamage(500);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }
        
        /// <summary>
        /// There is no IsHuman test here. IS_MODEL_A_HORSE picks out horses, and the first one
        /// found that is not tied to the player takes 500 damage.
        /// </summary>
        public static CrowdResponse KillHorse(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            bool ishorse = Function.Call<bool>(Hash.IS_MODEL_A_HORSE, element.Model.Hash);
                            if (ishorse)
                            {
                                // The player's last mount and any mount in or on a vehicle are
                                // compared by handle with the candidate, so the player's own horse
                                // is spared.
                                int lastMount = Function.Call<int>(Hash.GET_PLAYERS_LAST_MOUNT, Game.Player.Handle);
                                int mountInVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_IN_VEHICLE, Game.Player.Handle);
                                int mountOnVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_ON_VEHICLE, Game.Player.Handle);

                                if (element.Handle != lastMount && element.Handle != mountInVehicle && element.Handle != mountOnVehicle)
                                {
                                    element.ApplyDamage(500);
                                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Same filter as KillHorse, applied to every horse within 25 units.
        /// </summary>
        public static CrowdResponse KillHorses(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            bool ishorse = Function.Call<bool>(Hash.IS_MODEL_A_HORSE, element.Model.Hash);
                            if (ishorse)
                            {
                                int lastMount = Function.Call<int>(Hash.GET_PLAYERS_LAST_MOUNT, Game.Player.Handle);
                                int mountInVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_IN_VEHICLE, Game.Player.Handle);
                                int mountOnVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_ON_VEHICLE, Game.Player.Handle);

                                if (element.Handle != lastMount && element.Handle != mountInVehicle && element.Handle != mountOnVehicle)
                                {
                                    element.ApplyDamage(500);
                                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Same horse filter as KillHorse; the first match gets an upward force of 40.
        /// </summary>
        public static CrowdResponse LaunchHorse(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            bool ishorse = Function.Call<bool>(Hash.IS_MODEL_A_HORSE, element.Model.Hash);
                            if (ishorse)
                            {
                                int lastMount = Function.Call<int>(Hash.GET_PLAYERS_LAST_MOUNT, Game.Player.Handle);
                                int mountInVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_IN_VEHICLE, Game.Player.Handle);
                                int mountOnVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_ON_VEHICLE, Game.Player.Handle);

                                if (element.Handle != lastMount && element.Handle != mountInVehicle && element.Handle != mountOnVehicle)
                                {
                                    element.ApplyForce(new Vector3(0f, 0f, 40f));
                                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Every horse that passes the filter gets the force of 40.
        /// </summary>
        public static CrowdResponse LaunchHorses(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            bool ishorse = Function.Call<bool>(Hash.IS_MODEL_A_HORSE, element.Model.Hash);
                            if (ishorse)
                            {
                                int lastMount = Function.Call<int>(Hash.GET_PLAYERS_LAST_MOUNT, Game.Player.Handle);
                                int mountInVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_IN_VEHICLE, Game.Player.Handle);
                                int mountOnVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_ON_VEHICLE, Game.Player.Handle);

                                if (element.Handle != lastMount && element.Handle != mountInVehicle && element.Handle != mountOnVehicle)
                                {
                                    element.ApplyForce(new Vector3(0f, 0f, 40f));
                                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Applies 500 damage to every living human non-player within 25 units.
        /// </summary>
        public static CrowdResponse KillNPCs(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && element.IsHuman && !element.IsPlayer && !element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            element.ApplyDamage(500);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// The filter is reversed to IsDead. Every dead horse within 25 units, except those tied to
        /// the player, is revived.
        /// </summary>
        public static CrowdResponse ReviveHorses(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && !element.IsPlayer && element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            bool ishorse = Function.Call<bool>(Hash.IS_MODEL_A_HORSE, element.Model.Hash);
                            if (ishorse)
                            {
                                int lastMount = Function.Call<int>(Hash.GET_PLAYERS_LAST_MOUNT, Game.Player.Handle);
                                int mountInVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_IN_VEHICLE, Game.Player.Handle);
                                int mountOnVehicle = Function.Call<int>(Hash.GET_MOUNT_IS_ON_VEHICLE, Game.Player.Handle);

                                if (element.Handle != lastMount && element.Handle != mountInVehicle && element.Handle != mountOnVehicle)
                                {
                                    Function.Call(Hash.REVIVE_INJURED_PED, element.Handle);
                                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Revives every dead human non-player within 25 units; retry when there is none.
        /// </summary>
        public static CrowdResponse ReviveNPCs(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Ped[] pedlist = World.GetAllPeds();
                if (pedlist != null)
                {
                    foreach (Ped element in pedlist)
                    {
                        if (element != null && element.IsHuman && !element.IsPlayer && element.IsDead && element.Position.DistanceTo(Game.Player.Character.Position) < 25f)
                        {
                            Function.Call(Hash.REVIVE_INJURED_PED, element.Handle);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Gives the weapon with 0 ammo, and retries when it is already owned; the other Give
        /// handlers differ only in hash and ammo.
        /// </summary>
        public static CrowdResponse GiveHatchet(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (!Game.Player.Character.Weapons.HasWeapon(0x09E12A01))
                Game.Player.Character.Weapons.Give(0x09E12A01, 0, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GivePistol(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // 36 rounds, refused if already owned.
            if (!Game.Player.Character.Weapons.HasWeapon(0x8580C63E))
                Game.Player.Character.Weapons.Give(0x8580C63E, 36, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveRevolver(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (!Game.Player.Character.Weapons.HasWeapon(0x7BBD1FF6))
                Game.Player.Character.Weapons.Give(0x7BBD1FF6, 36, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveRepeater(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (!Game.Player.Character.Weapons.HasWeapon(0xA84762EC))
                Game.Player.Character.Weapons.Give(0xA84762EC, 36, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveShotgun(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // 24 rounds, refused if already owned.
            if (!Game.Player.Character.Weapons.HasWeapon(0x6DFA071B))
                Game.Player.Character.Weapons.Give(0x6DFA071B, 24, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveSniper(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (!Game.Player.Character.Weapons.HasWeapon(0x53944780))
                Game.Player.Character.Weapons.Give(0x53944780, 24, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveRifle(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (!Game.Player.Character.Weapons.HasWeapon(0x772C8DD6))
                Game.Player.Character.Weapons.Give(0x772C8DD6, 36, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveDynamite(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Two pieces, refused if already owned.
            if (!Game.Player.Character.Weapons.HasWeapon(0xA64DAA5E))
                Game.Player.Character.Weapons.Give(0xA64DAA5E, 2, false, true);
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Picks a random model from one of three lists and starts a timer, leaving OnTick to do
        /// the swap. EndTimed, death or disconnect queue the return to playermodel.
        /// </summary>
        public static CrowdResponse ChangeModel(ControlClient client, CrowdRequest req)
        {
            // A cast between two enum types goes by underlying value, so the TIMED value of
            // CrowdStatus is sent as a CrowdResponse status.
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            PedHash[] valid_gang =
                {
                    (PedHash)1944593012u,
                    (PedHash)1225208808u,
                    (PedHash)3728088421u,
                    (PedHash)1038525765u,
                    (PedHash)2587765243u,
                    (PedHash)3325503199u,
                    (PedHash)4172177293u,
                    (PedHash)1407031519u,
                    (PedHash)2070393450u,
                    (PedHash)3663302844u
                };

            PedHash[] valid_stranger =
                {
                    (PedHash)2208091308u,
                    (PedHash)888681950u,
                    (PedHash)3646671741u,
                    (PedHash)1006076574u,
                    (PedHash)3988846378u,
                    (PedHash)4133413857u,
                    (PedHash)2876015545u,
                    (PedHash)2520045493u,
                    (PedHash)226182679u
                };

            PedHash[] valid_animal =
                {
                    (PedHash)2402686849u,
                    (PedHash)730092646u,
                    (PedHash)1654513481u,
                    (PedHash)2331361960u,
                    (PedHash)1462895032u,
                    (PedHash)2231784221u,
                    (PedHash)4244282910u,
                    (PedHash)1087552700u,
                    (PedHash)2615308499u,
                    (PedHash)3196525352u,
                    (PedHash)3753204865u,
                    (PedHash)846659001u
                };

            // A pending swap or a player in a vehicle or on a mount gives retry. OnTick only swaps
            // on foot, and one pending target at a time is kept.
            if ((targetmodel != null) || (Game.Player.Character.CurrentVehicle != null || Game.Player.Character.IsOnMount))
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            PedHash model;

            Model curmodel;

            switch (req.code)
            {
                case "model_animal":
                    // Draws again while the pick equals the current model. The loop ends as soon
                    // as it draws any hash other than the current one.
                    do
                    {
                        model = valid_animal[rnd.Next(valid_animal.Length)];
                        curmodel = Game.Player.Character.Model;
                    } while ((int)model == curmodel.Hash);
                    targetanimal = true;
                    break;

                case "model_gang":
                    do
                    {
                        model = valid_gang[rnd.Next(valid_gang.Length)];
                        curmodel = Game.Player.Character.Model;
                    } while ((int)model == curmodel.Hash);
                    targetanimal = false;
                    break;

                case "model_stranger":
                    do
                    {
                        model = valid_stranger[rnd.Next(valid_stranger.Length)];
                        curmodel = Game.Player.Character.Model;
                    } while ((int)model == curmodel.Hash);
                    targetanimal = false;
                    break;

                // Only the three model codes are mapped to this handler; any other code retries.
                default:
                    resp = CrowdResponse.Status.STATUS_RETRY;
                    return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Log("Model change: " + model.ToString("X"));

            // 60 seconds unless the request carries its own duration. Null means a timer with this
            // code is already running.
            TimerEntry entry = StartTimed(req, 60000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            // The current model is recorded as playermodel only when it is one of the two hashes
            // tested in OnTick, together with its attributes. Chaining from another changed model
            // keeps the earlier record.
            curmodel = Game.Player.Character.Model;
            if (curmodel.Hash == 0xB69710 || curmodel.Hash == 0xD7114C9)
            {
                playermodel = curmodel;
                SavePlayerAttributes();
            }

            // Only requests the load. targetmodel is set after the timer has started, so a refused
            // timer leaves nothing pending.
            Function.Call(Hash.REQUEST_MODEL, (uint)model, true);
            
            targetmodel = new Model(model);

            // A SUCCESS with the duration is sent directly on the socket, and the returned
            // TIMED response is sent by RequestCycle.
            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            // At 30 FPS, StartTimed stores 60000 ms as 1800 frames, and 1800 * 1000 / 30 converts
            // it back to 60000 ms.
            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        /// <summary>
        /// Removes the weapon in hand. It refuses while an animal, with no weapon in hand, or
        /// holding WeaponHash.Unarmed, the same hash left out of saves.
        /// </summary>
        public static CrowdResponse TakeWeapon(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if ((!isanimal) && (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash != WeaponHash.Unarmed))
            {
                // Removes the weapon object currently in hand, whatever its ammo.
                Game.Player.Character.Weapons.Remove(Game.Player.Character.Weapons.Current);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse GiveAmmo(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";
            int maxamount = 0;

            // Needs human form and a weapon in hand other than Unarmed.
            if ((!isanimal) && (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash != WeaponHash.Unarmed))
            {
                // The cap depends on the current ammo type. Unlisted types retry. The unchecked
                // casts let constants above int.MaxValue wrap into the enum's range.
                switch (Game.Player.Character.Weapons.Current.AmmoType)
                {
                    case (AmmoType)0x0D05319F: // Pistol
                    case (AmmoType)0x7DF4D025:
                    case (AmmoType)0x743D4F54:
                        maxamount = 100;
                        break;
                    case (AmmoType)0x64356159: // Rifle
                    case unchecked((AmmoType)0xB0B80B9A):
                        maxamount = 200;
                        break;
                    case unchecked((AmmoType)0x90083D3B): // Sniper
                        maxamount = 60;
                        break;
                    case (AmmoType)0x1C9D6E9D: // Shotgun
                        maxamount = 8;
                        break;
                    default:
                        resp = CrowdResponse.Status.STATUS_RETRY;
                        return new CrowdResponse(req.GetReqID(), resp, message);
                }

                // At or above the cap, nothing is added.
                if (Game.Player.Character.Weapons.Current.Ammo >= maxamount)
                {
                    resp = CrowdResponse.Status.STATUS_RETRY;
                    return new CrowdResponse(req.GetReqID(), resp, message);
                }

                // Adds a tenth of the cap, at least 1, then clamps. Pistol with 95: 95 + 10 = 105,
                // clamped to 100. Shotgun: 8 / 10 = 0, raised to 1.
                int ammo = maxamount / 10;
                if (ammo < 1)
                    ammo = 1;
                ammo += Game.Player.Character.Weapons.Current.Ammo;
                if (ammo > maxamount)
                    ammo = maxamount;
                Game.Player.Character.Weapons.Current.Ammo = ammo;
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse TakeAmmo(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";
            int maxamount = 0;

            // Needs at least one round as well as a weapon in hand.
            if ((!isanimal) && (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash != WeaponHash.Unarmed && Game.Player.Character.Weapons.Current.Ammo > 0))
            {
                switch (Game.Player.Character.Weapons.Current.AmmoType)
                {
                    case (AmmoType)0x0D05319F: // Pistol
                    case (AmmoType)0x7DF4D025:
                    case (AmmoType)0x743D4F54:
                        maxamount = 100;
                        break;
                    case (AmmoType)0x64356159: // Rifle
                    case unchecked((AmmoType)0xB0B80B9A):
                        maxamount = 200;
                        break;
                    case unchecked((AmmoType)0x90083D3B): // Sniper
                        maxamount = 60;
                        break;
                    case (AmmoType)0x1C9D6E9D: // Shotgun
                        maxamount = 8;
                        break;
                    default:
                        resp = CrowdResponse.Status.STATUS_RETRY;
                        return new CrowdResponse(req.GetReqID(), resp, message);
                }

                // Removes a tenth of the cap, at least 1: 20 for rifle ammo, 1 for shotgun ammo.
                int ammo = maxamount / 10;
                if (ammo < 1)
                    ammo = 1;

                // The removal goes by the current weapon's ammo type rather than by weapon; the
                // final argument is passed unchanged.
                Function.Call(Hash.REMOVE_AMMO_FROM_PED_BY_TYPE, Game.Player.Character.Handle, (uint)Game.Player.Character.Weapons.Current.AmmoType, ammo, 0xA07362E6);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse FillAmmo(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";
            int maxamount = 0;

            // Same guard and caps as GiveAmmo. Ammo is set straight to the cap, or the request
            // retries when already there.
            if ((!isanimal) && (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash != WeaponHash.Unarmed))
            {
                switch (Game.Player.Character.Weapons.Current.AmmoType)
                {
                    case (AmmoType)0x0D05319F: // Pistol
                    case (AmmoType)0x7DF4D025:
                    case (AmmoType)0x743D4F54:
                        maxamount = 100;
                        break;
                    case (AmmoType)0x64356159: // Rifle
                    case unchecked((AmmoType)0xB0B80B9A):
                        maxamount = 200;
                        break;
                    case unchecked((AmmoType)0x90083D3B): // Sniper
                        maxamount = 60;
                        break;
                    case (AmmoType)0x1C9D6E9D: // Shotgun
                        maxamount = 8;
                        break;
                    default:
                        resp = CrowdResponse.Status.STATUS_RETRY;
                        return new CrowdResponse(req.GetReqID(), resp, message);
                }

                if (Game.Player.Character.Weapons.Current.Ammo >= maxamount)
                {
                    resp = CrowdResponse.Status.STATUS_RETRY;
                    return new CrowdResponse(req.GetReqID(), resp, message);
                }

                Game.Player.Character.Weapons.Current.Ammo = maxamount;
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse EmptyAmmo(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";
            int maxamount = 0;

            // Needs a weapon in hand with at least one round, of a type listed in the switch;
            // other types retry.
            if ((!isanimal) && (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash != WeaponHash.Unarmed && Game.Player.Character.Weapons.Current.Ammo > 0))
            {
                switch (Game.Player.Character.Weapons.Current.AmmoType)
                {
                    case (AmmoType)0x0D05319F: // Pistol
                    case (AmmoType)0x7DF4D025:
                    case (AmmoType)0x743D4F54:
                        maxamount = 100;
                        break;
                    case (AmmoType)0x64356159: // Rifle
                    case unchecked((AmmoType)0xB0B80B9A):
                        maxamount = 200;
                        break;
                    case unchecked((AmmoType)0x90083D3B): // Sniper
                        maxamount = 60;
                        break;
                    case (AmmoType)0x1C9D6E9D: // Shotgun
                        maxamount = 8;
                        break;
                    default:
                        resp = CrowdResponse.Status.STATUS_RETRY;
                        return new CrowdResponse(req.GetReqID(), resp, message);
                }

                // The whole current count is removed by type, leaving none of it.
                int ammo = Game.Player.Character.Weapons.Current.Ammo;

                Function.Call(Hash.REMOVE_AMMO_FROM_PED_BY_TYPE, Game.Player.Character.Handle, (uint)Game.Player.Character.Weapons.Current.AmmoType, ammo, 0xA07362E6);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse WantedUp(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Adds 5000 to the current wanted value, so 1000 becomes 6000; always reports success.
            int oldright = Function.Call<int>(Hash.GET_PLAYER_WANTED_RIGHT, Game.Player.Handle);

            Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, oldright + 5000);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// The new wanted value is the current value minus 5000.
        /// </summary>
        public static CrowdResponse WantedDown(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            int oldright = Function.Call<int>(Hash.GET_PLAYER_WANTED_RIGHT, Game.Player.Handle);

            Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, oldright - 5000);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse BailCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Needs a current vehicle and no boarding in progress.
            if (Game.Player.Character.CurrentVehicle != null && Game.Player.Character.IsInVehicle() && !Game.Player.Character.IsGettingIntoAVehicle)
            {
                // 1 << 12 is 4096, passed as the LeaveVehicleFlags value.
                Game.Player.Character.Task.ExitVehicle(Game.Player.Character.CurrentVehicle, (LeaveVehicleFlags)(1 << 12));
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse BailHorse(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Needs a current mount; the player is then ordered to dismount it.
            if (Game.Player.Character.CurrentMount != null && Game.Player.Character.IsOnMount)
            {
                Game.Player.Character.Task.DismountAnimal(Game.Player.Character.CurrentMount);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse Agitate(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            if (Game.Player.Character.CurrentMount != null && Game.Player.Character.IsOnMount)
            {
                // Applies only while mounted; the native is called on the current mount.
                Function.Call(Hash.SET_HORSE_GIVE_COMBAT_WARNING, Game.Player.Character.CurrentMount, false);
            }
            else
                resp = CrowdResponse.Status.STATUS_RETRY;

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// The native reads this block by field position, so the order must stay as it is. Each of
        /// the eight fields takes 8 bytes in a 64-bit process, giving 64 bytes in C#'s default
        /// sequential layout.
        /// </summary>
        public unsafe struct ScriptedSpeechParams
        {
            public byte* speechName;
            public byte* voiceName;
            public long variation;
            public ulong speechParamHash;
            public ulong listenerPed;
            public long syncOverNetwork;
            public long v7;
            public long v8;
        }

        /// <summary>
        /// Builds the speech block on the stack and passes its address to
        /// PLAY_PED_AMBIENT_SPEECH_NATIVE for the player's ped; always reports success.
        /// </summary>
        public static unsafe CrowdResponse PlayVoice(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            Screen.ShowSubtitle($"{sizeof(char*)} 4");

            // A local struct lives on the stack, so its address can be taken without a fixed
            // statement.
            ScriptedSpeechParams speech;
            // Every field is set before the call; the two names are filled in inside the fixed
            // blocks below.
            speech.variation = 1;
            speech.speechParamHash = 1017772929;
            speech.listenerPed = 0;
            speech.syncOverNetwork = 1;
            speech.v7 = 1;
            speech.v8 = 1;


            // The native reads zero-ended byte strings. They are pinned with fixed, so their
            // addresses stay valid only inside these blocks. The native call must stay nested
            // inside both.
            fixed (byte* speechName = "ALERT_POSSIBLE_SUSPECT_MALE_01\0"u8)
            {
                speech.speechName = speechName;
                fixed (byte* voiceName = "0405_U_M_M_RhdSheriff_01\0"u8)
                {
                    speech.voiceName = voiceName;
                    Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_NATIVE, Game.Player.Character.Handle, (int*)&speech);
                }
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // Fifteen vehicle hashes, one picked at random.
            VehicleHash[] spawns = {
                (VehicleHash)3015988546u, (VehicleHash)3194579596u, (VehicleHash)2433126343u, (VehicleHash)3470709364u,
                (VehicleHash)2241085408u, (VehicleHash)2947683355u, (VehicleHash)3724275886u, (VehicleHash)1596452133u,
                (VehicleHash)1761016051u, (VehicleHash)4158133943u, (VehicleHash)2586870135u, (VehicleHash)2109471093u,
                (VehicleHash)1745694728u, (VehicleHash)4011804713u, (VehicleHash)2428834674u
            };

            VehicleHash model = spawns[rnd.Next(spawns.Length)];

            // Spawned 3 units ahead, turned 90 degrees from the player's heading, placed on the
            // ground and tracked by AddSpawn.
            Vehicle spawned = World.CreateVehicle(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 3f), Game.Player.Character.Heading + 90f);
            spawned.PlaceOnGround();
            AddSpawn(spawned);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnBalloon(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            VehicleHash model = (VehicleHash)1588640480u;

            // Same spawn path as SpawnCar with one fixed model, 4 units ahead.
            Vehicle spawned = World.CreateVehicle(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 4f), Game.Player.Character.Heading + 90f);
            spawned.PlaceOnGround();
            AddSpawn(spawned);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnTrain(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            VehicleHash model = (VehicleHash)164947977u;

            // Same path again with another fixed model, also 4 units ahead.
            Vehicle spawned = World.CreateVehicle(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 4f), Game.Player.Character.Heading + 90f);
            spawned.PlaceOnGround();
            AddSpawn(spawned);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse SpawnHorse(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            PedHash[] spawns = {
                (PedHash)2331569696u, (PedHash)3844913586u, (PedHash)1792770814u, (PedHash)2615308499u, (PedHash)3044868499u,
                (PedHash)3976688506u, (PedHash)1883159941u, (PedHash)55096099u, (PedHash)3836569440u, (PedHash)3850356320u,
                (PedHash)705691988u, (PedHash)746627200u, (PedHash)3266891371u, (PedHash)2130094044u, (PedHash)3265689970u,
                (PedHash)604357666u, (PedHash)3154316677u, (PedHash)2740139642u, (PedHash)2295768478u, (PedHash)84224102u,
                (PedHash)1496579364u, (PedHash)2771210176u, (PedHash)3891496972u, (PedHash)1576849913u, (PedHash)3369743360u,
                (PedHash)2747528390u, (PedHash)2268702249u, (PedHash)3659727738u, (PedHash)3708068671u, (PedHash)937246805u,
                (PedHash)3675834923u, (PedHash)2853822945u, (PedHash)3611375277u, (PedHash)1544366970u, (PedHash)337109765u,
                (PedHash)2577292751u, (PedHash)549900435u, (PedHash)2574715445u, (PedHash)766293155u, (PedHash)1825358734u,
                (PedHash)1138427579u, (PedHash)2147082926u, (PedHash)506887890u, (PedHash)687445866u, (PedHash)861505058u,
                (PedHash)1593035738u, (PedHash)2938541550u, (PedHash)2534283137u, (PedHash)3746952678u, (PedHash)1800725969u,
                (PedHash)2903819373u, (PedHash)3648506912u, (PedHash)3113805827u, (PedHash)2652482150u, (PedHash)2808262365u,
                (PedHash)1139858530u, (PedHash)3241327312u, (PedHash)3353233433u, (PedHash)3210570132u, (PedHash)3719207658u,
                (PedHash)2576867136u, (PedHash)979093383u, (PedHash)1760888205u, (PedHash)291878635u, (PedHash)3475269784u,
                (PedHash)1705182311u, (PedHash)2398128611u, (PedHash)4216693514u, (PedHash)2231677610u, (PedHash)4047701352u,
                (PedHash)2778747694u, (PedHash)3029936376u, (PedHash)2024948086u, (PedHash)1696286663u, (PedHash)2678679733u,
                (PedHash)2413811478u, (PedHash)3647946950u, (PedHash)3339729584u, (PedHash)2448647570u, (PedHash)4167555044u,
                (PedHash)2952807993u, (PedHash)3874368011u, (PedHash)3140560508u, (PedHash)2030804811u, (PedHash)1230359523u,
                (PedHash)3256530825u, (PedHash)3231829565u, (PedHash)96930969u, (PedHash)808655744u, (PedHash)917402668u,
                (PedHash)3380255174u, (PedHash)3696050027u, (PedHash)478986344u, (PedHash)3114539687u, (PedHash)43825738u,
                (PedHash)2119038574u, (PedHash)2145697477u, (PedHash)107013696u, (PedHash)3033152690u, (PedHash)1066034872u,
                (PedHash)36009259u, (PedHash)802784330u, (PedHash)2601097096u, (PedHash)2695284288u, (PedHash)1072019803u,
                (PedHash)1074477367u, (PedHash)4209077091u, (PedHash)2627177651u, (PedHash)1048964673u, (PedHash)446670976u,
                (PedHash)3567511317u, (PedHash)2120708491u, (PedHash)2370561502u, (PedHash)3768798163u, (PedHash)1861665605u,
                (PedHash)900144280u
            };

            // One horse model is drawn from the long list above.
            PedHash model = spawns[rnd.Next(spawns.Length)];

            // Spawned 3 units ahead and turned 90 degrees. No task is given, unlike SpawnNPC.
            Ped spawned = World.CreatePed(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 3f), Game.Player.Character.Heading + 90f, true, false);
            AddSpawn(spawned);
            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Works in two passes. The first collects vehicles within 25 units; the second explodes
        /// the first one that is drivable, not dead, not the player's and at least 4 units away.
        /// </summary>
        public static CrowdResponse KillCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle[] vehlist = World.GetAllVehicles();

                // Stays null when nothing is in range, which leaves the answer at retry.
                List<Vehicle> svehlist = null;

                foreach (Vehicle element in vehlist)
                {
                    if (element.Position.DistanceTo(Game.Player.Character.Position) <= 25f)
                    {
                        if (svehlist == null)
                            svehlist = new List<Vehicle>();

                        svehlist.Add(element);
                    }
                }

                if (svehlist != null)
                {
                    foreach (Vehicle element in svehlist)
                    {
                        if (element != null && element.IsDriveable && !element.IsDead && element != Game.Player.Character.CurrentVehicle)
                        {
                            // A vehicle closer than 4 units is skipped, so the blast is not set
                            // off beside the player.
                            if (element.Position.DistanceTo(Game.Player.Character.Position) < 4f)
                            {
                                continue;
                            }

                            World.AddExplosion(element.Position, 3, 0.5f, 0.5f);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse KillPlayerCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle curveh = Game.Player.Character.CurrentVehicle;

                // Needs a vehicle that is drivable and not already dead. Outside a vehicle the
                // request retries.
                if (curveh != null)
                {
                    if (curveh.IsDriveable && !curveh.IsDead)
                    {
                        World.AddExplosion(curveh.Position, 3, 0.5f, 0.5f);
                        resp = CrowdResponse.Status.STATUS_SUCCESS;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        /// <summary>
        /// Uses the same checks as KillCar but searches out to 50 units, and explodes every
        /// vehicle that passes them.
        /// </summary>
        public static CrowdResponse KillCars(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle[] vehlist = World.GetAllVehicles();

                List<Vehicle> svehlist = null;

                foreach (Vehicle element in vehlist)
                {
                    // The same two-pass scan as KillCar, with a 50-unit radius.
                    if (element.Position.DistanceTo(Game.Player.Character.Position) <= 50f)
                    {
                        if (svehlist == null)
                            svehlist = new List<Vehicle>();

                        svehlist.Add(element);
                    }
                }

                if (svehlist != null)
                {
                    foreach (Vehicle element in svehlist)
                    {
                        if (element != null && element.IsDriveable && !element.IsDead && element != Game.Player.Character.CurrentVehicle)
                        {
                            if (element.Position.DistanceTo(Game.Player.Character.Position) < 4f)
                            {
                                continue;
                            }

                            World.AddExplosion(element.Position, 3, 0.5f, 0.5f);
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse LaunchCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                // Searches 50 units. The first vehicle that is not dead, not rising faster than 4
                // and not the player's gets an upward force of 20.
                Vehicle[] vehlist = World.GetAllVehicles();

                List<Vehicle> svehlist = null;

                foreach (Vehicle element in vehlist)
                {
                    if (element.Position.DistanceTo(Game.Player.Character.Position) <= 50f)
                    {
                        if (svehlist == null)
                            svehlist = new List<Vehicle>();

                        svehlist.Add(element);
                    }
                }

                if (svehlist != null)
                {
                    foreach (Vehicle element in svehlist)
                    {
                        if (element != null && !element.IsDead && element.Velocity.Z < 4f && element != Game.Player.Character.CurrentVehicle)
                        {
                            element.ApplyForce(new Vector3(0f, 0f, 20f));
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse LaunchCars(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle[] vehlist = World.GetAllVehicles();

                List<Vehicle> svehlist = null;

                foreach (Vehicle element in vehlist)
                {
                    if (element.Position.DistanceTo(Game.Player.Character.Position) <= 50f)
                    {
                        if (svehlist == null)
                            svehlist = new List<Vehicle>();

                        svehlist.Add(element);
                    }
                }

                if (svehlist != null)
                {
                    foreach (Vehicle element in svehlist)
                    {
                        // Same filter as LaunchCar, applied to every vehicle found.
                        if (element != null && !element.IsDead && element.Velocity.Z < 4f && element != Game.Player.Character.CurrentVehicle)
                        {
                            element.ApplyForce(new Vector3(0f, 0f, 20f));
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse RepairCars(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle[] vehlist = World.GetAllVehicles();

                List<Vehicle> svehlist = null;

                foreach (Vehicle element in vehlist)
                {
                    if (element.Position.DistanceTo(Game.Player.Character.Position) <= 50f)
                    {
                        if (svehlist == null)
                            svehlist = new List<Vehicle>();

                        svehlist.Add(element);
                    }
                }

                if (svehlist != null)
                {
                    foreach (Vehicle element in svehlist)
                    {
                        // Repairs every vehicle within 50 units except the one the player sits in;
                        // success if any was repaired.
                        if (element != null && element != Game.Player.Character.CurrentVehicle)
                        {
                            element.Repair();
                            resp = CrowdResponse.Status.STATUS_SUCCESS;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse RepairPlayerCar(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_RETRY;
            string message = "";

            try
            {
                Vehicle curveh = Game.Player.Character.CurrentVehicle;

                // Only the player's current vehicle is repaired; on foot the request retries.
                if (curveh != null)
                {
                    curveh.Repair();
                    resp = CrowdResponse.Status.STATUS_SUCCESS;
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
                resp = CrowdResponse.Status.STATUS_RETRY;
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse Teleport(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // UpdateMissionEffects marks every tele_ code unavailable during missions, and this
            // guard refuses any teleport that still arrives then.
            if (Game.MissionFlag)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            // A vehicle is moved instead of the ped so the player stays inside it. The mount test
            // runs second, so a mount wins if both apply.
            Entity character = Game.Player.Character;
            if (Game.Player.Character.IsInVehicle() && Game.Player.Character.CurrentVehicle != null)
                character = Game.Player.Character.CurrentVehicle;
            if (Game.Player.Character.IsOnMount && Game.Player.Character.CurrentMount != null)
                character = Game.Player.Character.CurrentMount;

            // A new destination needs a case here, an entry in the constructor's map and a name in
            // UpdateMissionEffects' list.
            switch (req.code)
            {
                case "tele_valentine":
                    character.Position = new Vector3(-301f, 790f, 119f);
                    break;

                case "tele_wallace":
                    character.Position = new Vector3(-1303f, 395f, 96f);
                    break;

                case "tele_strawberry":
                    character.Position = new Vector3(-1790f, -372.5f, 160f);
                    break;

                case "tele_denis":
                    character.Position = new Vector3(2432.8f, -1216f, 46f);
                    break;

                case "tele_emerald":
                    character.Position = new Vector3(1519.727f, 419.9023f, 89.96617f);
                    break;

                case "tele_rhoads":
                    character.Position = new Vector3(1264.4f, -1311f, 77f);
                    break;

                case "tele_vanhorn":
                    character.Position = new Vector3(2958.6f, 518f, 45f);
                    break;

                case "tele_annesburg":
                    character.Position = new Vector3(2927f, 1325.9f, 44f);
                    break;

                case "tele_polter":
                    character.Position = new Vector3(-1334.729f, 2448.235f, 308.8669f);
                    break;

                case "tele_blackwater":
                    character.Position = new Vector3(-799.8634f, -1299.972f, 43.52706f);
                    break;

                case "tele_armadillo":
                    character.Position = new Vector3(-3640.664f, -2610.364f, -13.74456f);
                    break;

                default:
                    resp = CrowdResponse.Status.STATUS_RETRY;
                    return new CrowdResponse(req.GetReqID(), resp, message);
            }

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse HonorGood(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // The three honor handlers all clear G[11170] and differ only in the value written to
            // G[1347633]: 240, 40 or -240.
            GlobalCollection G = Game.Globals;
            G[11170].SetInt(0);
            G[1347633].SetInt(240);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse HonorNeutral(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            GlobalCollection G = Game.Globals;
            G[11170].SetInt(0);
            G[1347633].SetInt(40);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse HonorBad(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            GlobalCollection G = Game.Globals;
            G[11170].SetInt(0);
            G[1347633].SetInt(-240);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse RandomClothes(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";
            
            int outfit;
            // rnd.Next(58) gives 0 to 57. The four values listed below are replaced by preset 0,
            // so 0 is picked more often than the others.
            outfit = rnd.Next(58);
            switch (outfit)
            {
                case 14:
                case 17:
                case 25:
                case 28:
                    outfit = 0;
                    break;
            }
            Function.Call(Hash._SET_PED_OUTFIT_PRESET, Game.Player.Character, outfit, false);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse RandomHat(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            uint[] hats = {
                0x2514B2B9,
                0x05A94693,
                0xB2A7CB98,
                0x2968E73D,
                0xAE8ACE4E,
                0xD16013FC,
                0x3D9CEC78,
                0x5F74300A,
                0x48760F4A,
                };

            // Picks one of the nine component hashes, adds it to the player's ped, then refreshes
            // the ped's variation.
            int hat = rnd.Next(hats.Length);

            Function.Call(Hash.ADD_SHOP_PED_COMPONENT_TO_CACHE_WITH_PRESET, Game.Player.Character, hats[hat]);

            Function.Call(Hash._UPDATE_PED_VARIATION, Game.Player.Character, 0, 1, 1, 1, false);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static CrowdResponse Lightning(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            string message = "";

            // The flash is placed at a random point within 7 units of the player.
            Vector3 pos = Game.Player.Character.Position.Around(7f);

            Function.Call(Hash.FORCE_LIGHTNING_FLASH, pos.X, pos.Y, pos.Z);

            return new CrowdResponse(req.GetReqID(), resp, message);
        }

        public static unsafe CrowdResponse Weather(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = CrowdResponse.Status.STATUS_SUCCESS;
            // Stays 0 for a code with no case, which the check below turns into retry.
            uint changeto = 0u;

            switch (req.code)
            {
                case "sunny":
                    changeto = 0x614A1F91;
                    break;
                case "foggy":
                    changeto = 0xD61BDE01;
                    break;
                case "cloudy":
                    changeto = 0x30FDAF5C;
                    break;
                case "rainy":
                    changeto = 0x54A69840;
                    break;
                case "snowy":
                    changeto = 0xEFB6EFF6;
                    break;
                case "blizzard":
                    changeto = 0x27EA2814;
                    break;
                case "thunderstorm":
                    changeto = 0x7C1C4A13;
                    break;
                case "sandstorm":
                    changeto = 0xB17F6111;
                    break;
            }

            uint currentWeather, nextWeather;
            float transition;

            // The native writes through the three pointers into these locals, giving the current
            // weather, the next weather and the transition value.
            Function.Call(Hash.GET_WEATHER_TYPE_TRANSITION, &currentWeather, &nextWeather, &transition);

            // A weather that is current or already coming next is refused, as is a code with no
            // case.
            if (changeto == currentWeather || changeto == nextWeather || changeto == 0)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, "");
            }

            // Any override is cleared before the new type is set; the assets are released
            // afterwards.
            Function.Call(Hash.CLEAR_OVERRIDE_WEATHER);

            Function.Call(Hash.SET_WEATHER_TYPE, changeto, 0, 1, 0, 0d, 0);

            Function.Call(Hash.RELEASE_WEATHER_ASSETS);

            return new CrowdResponse(req.GetReqID(), resp, "");
        }

        public static CrowdResponse OHKO(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // ohko and invin exclude each other, since both control health until they end.
            if (GetTimed("ohko") != null || GetTimed("invin") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            TimerEntry entry = StartTimed(req, 15 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            // Health is stored after the timer starts. RunTimed holds it at 1, and EndTimed writes
            // it back: 120 becomes 1 for 15 ready seconds, then 120 again.
            oldhealth = Game.Player.Character.Health;

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Invin(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // Invincibility from another source also refuses, since EndTimed clears invincibility
            // outright at the end.
            if (GetTimed("ohko") != null || GetTimed("invin") != null || Game.Player.IsInvincible)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            Game.Player.IsInvincible = true;

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Freeze(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // Refused in a vehicle. RunTimed re-applies the freeze every tick, and EndTimed lifts
            // it after 5 seconds.
            if (Game.Player.Character.CurrentVehicle != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            TimerEntry entry = StartTimed(req, 5 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            Game.Player.Character.FreezePosition = true;

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Drunk(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            if (Game.Player.Character.CurrentVehicle != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            // Each step here has a matching undo in EndTimed's drunk case; adding a step means
            // adding its undo there.
            Function.Call(Hash.CANCEL_EVENT_MOUNTING_ON_HORSE, Game.Player.Character.Handle, true);
            Function.Call(Hash._ADD_CAM_SHAKE, "DRUNK_SHAKE", 1f);
            Game.Player.Character.SetConfigFlag(100, true);
            Function.Call(Hash.REQUEST_ANIM_SET, "PlayerDrunk01");
            Function.Call(Hash.SET_PED_IS_DRUNK, Game.Player.Character.Handle, true, 1.0f);
            Function.Call(Hash.SET_PED_IS_DRUNK, Game.Player.Character.Handle, "very_drunk");

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Spin(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // No setup is needed; RunTimed turns the camera each tick while the timer runs.
            TimerEntry entry = StartTimed(req, 15 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Shake(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // Ending either shake or drunk stops all camera shakes, so a shake during drunk is
            // refused; otherwise its end would cut drunk's shake short.
            if (GetTimed("drunk") != null)
                return new CrowdResponse(req.GetReqID(), CrowdResponse.Status.STATUS_RETRY, message);

            TimerEntry entry = StartTimed(req, 15 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            Function.Call(Hash._ADD_CAM_SHAKE, "REINFORCED_LASSO_STRUGGLE_SHAKE", 2.0f);

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse InfAmmo(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            // Records the baseline that RunTimed's infammo case compares against; 0 when nothing
            // is in hand.
            if (Game.Player.Character.Weapons.Current != null)
            {
                oldammo = Game.Player.Character.Weapons.Current.Ammo;
            }
            else
                oldammo = 0;

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse InfStam(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // All the work happens in RunTimed's infstam case, which refills stamina every tick.
            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse InfDead(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // All the work happens in RunTimed's infdead case, which charges dead-eye every tick.
            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Reload(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // All the work happens in RunTimed's reload case.
            TimerEntry entry = StartTimed(req, 30 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse Pacifist(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // All the work happens in RunTimed's pacifist case, which disables firing each tick.
            TimerEntry entry = StartTimed(req, 15 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        public static CrowdResponse SuperJump(ControlClient client, CrowdRequest req)
        {
            CrowdResponse.Status resp = (CrowdResponse.Status)CrowdStatus.Status.STATUS_TIMED;
            string message = "";

            // All the work happens in RunTimed's superjump case, which enables the jump each tick.
            TimerEntry entry = StartTimed(req, 15 * 1000);

            if (entry == null)
            {
                resp = CrowdResponse.Status.STATUS_RETRY;
                return new CrowdResponse(req.GetReqID(), resp, message);
            }

            new CrowdResponse(req.id, CrowdResponse.Status.STATUS_SUCCESS, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);

            return new CrowdResponse(req.GetReqID(), resp, message, (int)((entry.dur * 1000) / Game.FPS));
        }

        /// <summary>
        /// Runs every tick. When not ready, each running timer sends PAUSED once and stops
        /// counting. When ready again it sends RESUMED once, then resumes counting.
        /// </summary>
        public static void ProcessTimed()
        {
            bool ready = isReady();

            // Finished entries are collected and removed after the loop, because removing from
            // timers while enumerating it throws InvalidOperationException.
            List<TimerEntry> remove = new List<TimerEntry>();
            foreach (TimerEntry entry in timers)
            {
                if (ready)
                {
                    if (entry.paused)
                    {
                        new CrowdResponse(entry.id, CrowdResponse.Status.STATUS_RESUMED, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);
                        entry.paused = false;
                    }

                    // One frame is taken off per ready tick; a 900-frame timer lasts 900 ready
                    // ticks.
                    entry.dur--;

                    // On the last tick EndTimed runs instead of RunTimed, so that tick applies no
                    // effect.
                    if (entry.dur <= 0)
                    {
                        EndTimed(entry);
                        remove.Add(entry);
                    }
                    else
                    {
                        RunTimed(entry.code);
                    }
                }
                else
                {
                    if (!entry.paused)
                    {
                        new CrowdResponse(entry.id, CrowdResponse.Status.STATUS_PAUSED, "", (int)((entry.dur * 1000) / Game.FPS)).Send(ControlClient.Socket);
                        entry.paused = true;
                    }
                }
            }

            foreach (TimerEntry entry in remove)
            {
                timers.Remove(entry);
            }
        }

        /// <summary>
        /// Returns the first entry with this code, or null; StartTimed keeps at most one per code.
        /// </summary>
        public static TimerEntry GetTimed(string code)
        {
            foreach (TimerEntry entry in timers)
            {
                if (entry.code == code)
                    return entry;
            }

            return null;
        }

        public static TimerEntry StartTimed(CrowdRequest req, int dur)
        {
            // A second timer for the same code is refused with null, and each caller turns that
            // into retry.
            foreach (TimerEntry t in timers)
            {
                if (t.code == req.code)
                {
                    return null;
                }
            }

            // A duration in the request, in milliseconds, replaces the handler's default.
            if (req.duration != 0)
                dur = req.duration;

            // Milliseconds are turned into frames at the current rate and truncated: 15000 ms at
            // 59.5 FPS gives 892.5, stored as 892.
            TimerEntry entry = new TimerEntry(req.id, req.code, (int)(dur * Game.FPS / 1000f));

            timers.Add(entry);

            return entry;
        }

        /// <summary>
        /// Called once per ready tick for each running timer; codes without a case here do all
        /// their work at start and end.
        /// </summary>
        public static unsafe void RunTimed(string code)
        {
            switch (code)
            {
                case "pacifist":
                    Game.Player.DisableFiringThisFrame(true);
                    break;

                case "superjump":
                    Game.Player.SetSuperJumpThisFrame();
                    break;

                case "ohko":
                    // Health is forced down to 1 each tick, so a single hit kills until EndTimed
                    // restores oldhealth.
                    if (Game.Player.Character.Health > 1)
                    {
                        Game.Player.Character.Health = 1;
                    }
                    break;

                case "freeze":
                    Game.Player.Character.FreezePosition = true;
                    break;

                case "spin":
                    // The camera turns one degree per tick. A 15-second spin at 60 FPS is 900
                    // ticks, so 900 degrees, two and a half turns.
                    float oldheading = Function.Call<float>(Hash.GET_GAMEPLAY_CAM_RELATIVE_HEADING);
                    oldheading += 1;
                    Function.Call(Hash.SET_GAMEPLAY_CAM_RELATIVE_HEADING, oldheading, 1f);
                    break;

                case "reload":
                    if (Game.Player.Character.Weapons.Current != null)
                    {
                        int ammoInClip = 0;
                        // GET_AMMO_IN_CLIP writes the clip count into ammoInClip through the
                        // pointer, so it must be a local whose address stays fixed for the call.
                        bool reloading = Function.Call<bool>(Hash.GET_AMMO_IN_CLIP, Game.Player.Character.Handle, &ammoInClip, (uint)Game.Player.Character.Weapons.Current.Hash);
                        if (reloading)
                        {
                            // A clip holding more than one round is cut to one, so every shot
                            // needs a reload.
                            if (ammoInClip > 1)
                                Function.Call(Hash.SET_AMMO_IN_CLIP, Game.Player.Character.Handle, (uint)Game.Player.Character.Weapons.Current.Hash, 1);
                        }
                    }
                    break;

                case "infammo":
                    if (Game.Player.Character.Weapons.Current != null)
                    {
                        // A rise in ammo, such as a pickup, becomes the new baseline. With a
                        // baseline of 30, a shot leaving 29 is a drop of 1, so 30 is put back.
                        if (Game.Player.Character.Weapons.Current.Ammo > oldammo)
                        {
                            oldammo = Game.Player.Character.Weapons.Current.Ammo;
                        }
                        else if ((oldammo - Game.Player.Character.Weapons.Current.Ammo) < 3) // Catch 1-2 bullet follow through (Not all gun types have them though)
                        {
                            Game.Player.Character.Weapons.Current.Ammo = oldammo;
                        }
                        else
                        {
                            oldammo = Game.Player.Character.Weapons.Current.Ammo;
                            if (oldammo == 0)
                            {
                                oldammo = 1;
                                Game.Player.Character.Weapons.Current.Ammo = oldammo;
                            }
                        }
                    }
                    break;

                case "infstam":
                    Function.Call(Hash._RESTORE_PED_STAMINA, Game.Player.Character.Handle, 100f);
                    break;

                case "infdead":
                    Function.Call(Hash.SPECIAL_ABILITY_CHARGE_ABSOLUTE, Game.Player.Handle, 100f, 0, 0, true);
                    break;
            }
        }

        public static void EndTimed(TimerEntry entry)
        {
            // COMPLETED is sent before any undo, so the remote side hears of the end even if an
            // undo throws.
            new CrowdResponse(entry.id, CrowdResponse.Status.STATUS_COMPLETED, "", 0).Send(ControlClient.Socket);

            // Every model_ code reverts the same way as a disconnect. OnTick applies the revert
            // once the model has loaded and the player is on foot.
            if (entry.code.StartsWith("model_"))
            {
                targetmodel = playermodel;
                modelchange = false;
                targetanimal = false;
                Function.Call(Hash.REQUEST_MODEL, (uint)playermodel.Hash, true);
            }

            switch (entry.code)
            {
                case "ohko":
                    Game.Player.Character.Health = oldhealth;
                    break;

                case "invin":
                    Game.Player.IsInvincible = false;
                    break;

                case "freeze":
                    Game.Player.Character.FreezePosition = false;
                    break;

                case "shake":
                    Function.Call(Hash._STOP_ALL_CAM_SHAKES, true);
                    break;

                case "drunk":
                    Function.Call(Hash.CANCEL_EVENT_MOUNTING_ON_HORSE, Game.Player.Character.Handle, false);
                    Function.Call(Hash._STOP_ALL_CAM_SHAKES, true);
                    Game.Player.Character.SetConfigFlag(100, false);
                    Function.Call(Hash.REMOVE_ANIM_SET, "PlayerDrunk01");
                    Function.Call(Hash.SET_PED_IS_DRUNK, Game.Player.Character.Handle, false, 0.0f);
                    Function.Call(Hash.RESET_PED_MOVEMENT_CLIPSET, Game.Player.Character.Handle, "arthur_healthy");
                    Function.Call(Hash.RESET_PED_WEAPON_MOVEMENT_CLIPSET, Game.Player.Character.Handle, "default");
                    break;
            }
        }

        /// <summary>
        /// Tracks spawned vehicles and caps them at 32, or at 5 during a mission. At the cap, the
        /// oldest entry that is not the player's current vehicle is deleted to make room.
        /// </summary>
        public static void AddSpawn(Vehicle veh)
        {
            int limit = 32;

            if (Game.MissionFlag)
                limit = 5;

            if (vspawns.Count >= limit)
            {
                for (int i = 0; i < vspawns.Count; i++)
                {
                    Vehicle oldest = vspawns[i];

                    if (oldest == Game.Player.Character.CurrentVehicle)
                        continue;

                    // Removing inside the for loop is followed at once by break, so the shifted
                    // indices are never used.
                    vspawns.Remove(oldest);

                    try
                    {
                        // A failing Delete is ignored, since the entry has already left the list.
                        oldest.Delete();
                    }
                    catch { }

                    break;
                }
            }

            vspawns.Add(veh);
        }

        /// <summary>
        /// Caps tracked peds at 48. At the cap the first, oldest, entry is removed and deleted,
        /// even one the player is riding.
        /// </summary>
        public static void AddSpawn(Ped ped)
        {
            if (nspawns.Count >= 48)
            {
                Ped oldest = nspawns[0];

                nspawns.Remove(oldest);

                try
                {
                    oldest.Delete();
                }
                catch { }
            }

            nspawns.Add(ped);
        }

        /// <summary>
        /// Sends unavailable during a mission and available otherwise, for each teleport and model
        /// code.
        /// </summary>
        private void UpdateMissionEffects()
        {
            CrowdStatus.Status status;

            if (ismission)
                status = CrowdStatus.Status.STATUS_UNAVAIL;
            else
                status = CrowdStatus.Status.STATUS_AVAIL;

            // Nothing is sent before a socket exists. The constructor's call may run before the
            // connection is made, so OnTick repeats the update on connecting during a mission,
            // and whenever the mission flag changes.
            if (ControlClient.Socket == null)
                return;

            // Fourteen codes: every teleport and every model change.
            string[] codes = {
                "tele_valentine",
                "tele_wallace",
                "tele_strawberry",
                "tele_denis",
                "tele_emerald",
                "tele_rhoads",
                "tele_vanhorn",
                "tele_annesburg",
                "tele_polter",
                "tele_blackwater",
                "tele_armadillo",
                "model_animal",
                "model_stranger",
                "model_gang"
            };

            // One status object is reused, and only its code changes before each send.
            CrowdStatus cstatus = new CrowdStatus(0, "", status, "");

            foreach (string code in codes)
            {
                cstatus.code = code;
                cstatus.Send(ControlClient.Socket);
            }
        }

        /// <summary>
        /// Saves outfit, the three attribute ranks, the dead-eye level and the worn components, so
        /// RestorePlayerAttributes can reapply them after a swap back.
        /// </summary>
        private static unsafe void SavePlayerAttributes()
        {
            Ped ped = Game.Player.Character;
            Player player = Game.Player;

            playerOutfit = Function.Call<uint>(Hash.GET_PED_OUTFIT_PRESET, ped.Handle);

            // Indexes 0 to 2 fill the three slots of playerAttributesRanks.
            for (int i = 0; i < 3; i++)
            {
                playerAttributesRanks[i] = Function.Call<int>(Hash.GET_ATTRIBUTE_POINTS, ped.Handle, i);
            }

            playerDeadEyeLevel = Function.Call<int>(Hash.GET_MAX_SPECIAL_ABILITY_UNLOCKED, player.Handle);

            // The list is cleared first, so components from an earlier save are not reapplied.
            playerOldClothes.Clear();

            int components = Function.Call<int>(Hash.GET_NUM_COMPONENTS_IN_PED_MODEL_SETTING, ped.Handle);
            for (int i = 0; i < components; i++)
            {
                // Two fresh zeroed buffers per index, whose addresses are passed to
                // GET_COMPONENT_AT_INDEX.
                ComponentsStruct inFinalStruct = new ComponentsStruct(0), inProductStruct = new ComponentsStruct(0);
                uint hash = Function.Call<uint>(Hash.GET_COMPONENT_AT_INDEX, ped.Handle, i, true, (int*)&inFinalStruct, (int*)&inProductStruct);
                // A zero hash is skipped, so only real components are saved.
                if (hash != 0)
                {
                    playerOldClothes.Add(hash);
                }
            }
        }

        /// <summary>
        /// Holds one uint, zeroed by the constructor, and serves only as an output buffer whose
        /// address goes to a native; the constructor's argument is not read.
        /// </summary>
        private unsafe struct ComponentsStruct
        {
            private uint param;

            public ComponentsStruct(int n)
            {
                param = 0u;
            }
        }

        /// <summary>
        /// Runs from OnTick right after a swap to one of the two hashes and reapplies what
        /// SavePlayerAttributes stored.
        /// </summary>
        private static void RestorePlayerAttributes()
        {
            Ped ped = Game.Player.Character;
            Player player = Game.Player;

            // An outfit of 0 means no preset was read, so none is applied.
            if (playerOutfit != 0u)
                Function.Call(Hash._SET_PED_OUTFIT_PRESET, Game.Player.Character, playerOutfit, false);

            for (int i = 0; i < 3; i++)
            {
                Function.Call(Hash.SET_ATTRIBUTE_POINTS, ped.Handle, i, playerAttributesRanks[i]);
            }

            Function.Call(Hash.SET_MAX_SPECIAL_ABILITY_UNLOCKED, player.Handle, playerDeadEyeLevel);
            foreach (uint clothe in playerOldClothes)
            {
                // Each saved component hash is applied again as a shop item on the ped.
                Function.Call(Hash.APPLY_SHOP_ITEM_TO_PED, ped.Handle, clothe, 1, 1, 1);
            }
        }

        /// <summary>
        /// Records every weapon the player holds before an animal model removes them. For the
        /// weapon in hand, the clip and equipped state are also stored. WeaponHash.Unarmed is left
        /// out here, as in the ammo effects.
        /// </summary>
        private static void SaveWeapons()
        {
            Log("Saving Weapons");

            try
            {
                Log($"Player {Game.Player}");
                Log($"Character {Game.Player.Character}");
                Log($"Weapons {Game.Player.Character.Weapons}");
                Log($"Current {Game.Player.Character.Weapons.Current}");

                // Walks every WeaponHash value and keeps those the ped owns.
                foreach (WeaponHash wep in Enum.GetValues(typeof(WeaponHash)))
                {
                    if (Game.Player.Character.Weapons.HasWeapon((uint)wep) && wep != WeaponHash.Unarmed)
                    {
                        // The weapon in hand also keeps its clip and is marked equipped; the
                        // others store their ammo, a clip of 0 and not equipped.
                        if (Game.Player.Character.Weapons.Current != null && Game.Player.Character.Weapons.Current.Hash == wep)
                        {
                            Weapon curwep = Game.Player.Character.Weapons.Current;
                            Log($"Saving Weapon: {wep.ToString("X")} {curwep} {curwep.Ammo}");
                            weapons.Add(new WeaponEntry(wep, curwep.Ammo, curwep.AmmoInClip, true));
                        }
                        else
                        {
                            int ammo = Function.Call<int>(Hash.GET_AMMO_IN_PED_WEAPON, Game.Player.Character.Handle, (uint)wep);
                            Log($"Saving Weapon: {wep.ToString("X")} {ammo}");
                            weapons.Add(new WeaponEntry(wep, ammo, 0, false));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }

            Log("Done Saving Weapons");
        }

        /// <summary>
        /// Gives back each saved weapon the ped lacks, then clears the list.
        /// </summary>
        private static void RestoreWeapons()
        {
            Log("Restoring Weapons");

            try
            {
                foreach (WeaponEntry we in weapons)
                {
                    // A weapon the ped already has is skipped, so a repeated entry does not give
                    // it twice.
                    if (!Game.Player.Character.Weapons.HasWeapon((uint)we.hash))
                    {
                        Log("Restoring Weapon: " + we.hash.ToString("X"));
                        // Only the entry saved as equipped is equipped, and only when not in
                        // animal form.
                        Game.Player.Character.Weapons.Give((uint)we.hash, we.ammo, we.equipped && !isanimal, true);
                        // The clip is set after Give, once the weapon exists on the ped.
                        Game.Player.Character.Weapons[(uint)we.hash].AmmoInClip = we.clip;
                    }
                    else
                    {
                        Log("Already Had Weapon: " + we.hash.ToString("X"));
                    }
                }

                // The list is cleared only after every entry is handled; an exception leaves it
                // intact for the next restore.
                weapons.Clear();
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }

            Log("Done Restoring Weapons");
        }

        /// <summary>
        /// Tick counter read by OnTick's modulo test.
        /// </summary>
        private static int frame = 0;

        /// <summary>
        /// Consecutive dead or arrested ticks; OnTick acts at counts 1 and 130.
        /// </summary>
        private static int deadframe = 0;

        /// <summary>
        /// Health captured when OHKO starts and written back by EndTimed.
        /// </summary>
        private static int oldhealth = 0;
        private static int oldarmor = 0;

        /// <summary>
        /// Running timers, at most one per code; ProcessTimed counts them down.
        /// </summary>
        private static List<TimerEntry> timers = new List<TimerEntry>();

        /// <summary>
        /// One shared generator for all random picks.
        /// </summary>
        private static Random rnd = new Random();

        /// <summary>
        /// Whether the player is in animal form. The ammo and weapon effects refuse while it is
        /// set, and OnTick switches it when an animal swap happens.
        /// </summary>
        private static bool isanimal = false;
        /// <summary>
        /// Whether the pending swap is to an animal, so OnTick knows to save or restore weapons.
        /// </summary>
        private static bool targetanimal = false;
        /// <summary>
        /// Pending model for OnTick to apply; while it is not null, ChangeModel refuses.
        /// </summary>
        private static Model targetmodel = null;

        /// <summary>
        /// Model to return to after a change. It starts as 225514697, one of the two hashes OnTick
        /// and ChangeModel test.
        /// </summary>
        private static Model playermodel = (PedHash)225514697u;
        /// <summary>
        /// Set when the player wears a changed model; death and disconnect use it to decide on a
        /// revert.
        /// </summary>
        private static bool modelchange = false;

        /// <summary>
        /// Ammo baseline for RunTimed's infammo case.
        /// </summary>
        private static int oldammo = 0;
        /// <summary>
        /// Mission flag as last seen by OnTick, compared each tick to detect a change.
        /// </summary>
        private static bool ismission = false;

        /// <summary>
        /// Spawned vehicles, oldest first, capped by AddSpawn.
        /// </summary>
        public static List<Vehicle> vspawns = new List<Vehicle>();
        /// <summary>
        /// Spawned peds, oldest first, capped at 48 by AddSpawn.
        /// </summary>
        public static List<Ped> nspawns = new List<Ped>();

        private static RelationshipGroup fight;
        /// <summary>
        /// Three attribute ranks saved before a model change.
        /// </summary>
        private static int[] playerAttributesRanks = new int[3];
        private static int playerDeadEyeLevel = 0;
        /// <summary>
        /// Component hashes read by SavePlayerAttributes.
        /// </summary>
        private static List<uint> playerOldClothes = new List<uint>();
        /// <summary>
        /// Outfit preset saved before a model change; 0 skips reapplying it.
        /// </summary>
        private static uint playerOutfit = 0u;

        /// <summary>
        /// Weapons saved on becoming an animal, given back and cleared on returning to human form.
        /// </summary>
        private static List<WeaponEntry> weapons = new List<WeaponEntry>();
    }
}
