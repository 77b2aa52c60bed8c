// Stand-in for the game's .NET script host: loads each script DLL named on the command line,
// creates its scripts, raises Tick at Game.FPS ticks a second and Aborted on 'quit' or the end of
// its input. Player actions typed between ticks reach the states that scripts check. It is not
// the game: it prints what the scripts change instead of drawing it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using RDR2.Math;

namespace RDR2
{
    public static class ScriptHost
    {
        private static readonly List<Script> scripts = new List<Script>();

        public static void Main(string[] args)
        {
            Reset();
            foreach (string path in args)
            {
                Load(path);
            }

            ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    typed.Enqueue(line.Trim());
                }
                typed.Enqueue("quit");
            }) { IsBackground = true }.Start();

            Stopwatch clock = Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                while (typed.TryDequeue(out string action))
                {
                    if (action == "quit")
                    {
                        Abort();
                        return;
                    }
                    if (action != "" && !Act(action))
                        Show("Actions: pause, mission, die, revive, car, horse, exit, quit");
                }

                Tick();

                long wait = (long)(frame * 1000 / Game.FPS) - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
        }

        /// <summary>
        /// Starts a new game: the world holds only the player, every setting is as at start.
        /// </summary>
        public static void Reset()
        {
            Game.Reset();
        }

        /// <summary>
        /// Loads a script DLL in a context of its own, as the host does at every start, and
        /// creates each script in it.
        /// </summary>
        public static void Load(string path)
        {
            string fullPath = Path.GetFullPath(path);
            Assembly assembly = new AssemblyLoadContext(fullPath).LoadFromAssemblyPath(fullPath);
            foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
            {
                scripts.Add((Script)Activator.CreateInstance(type));
                Show("Loaded script " + type.FullName);
            }
        }

        /// <summary>
        /// One frame: rising entities slow down, then every script's Tick is raised.
        /// </summary>
        public static void Tick()
        {
            foreach (Entity entity in World.GetAllEntities().Where(e => e.Velocity.Z > 0f))
            {
                Vector3 velocity = entity.Velocity;
                velocity.Z = System.Math.Max(0f, velocity.Z - 9.81f / Game.FPS);
                entity.Velocity = velocity;
            }

            foreach (Script script in scripts.ToArray())
            {
                script.RaiseTick();
            }
        }

        /// <summary>
        /// Raises Aborted on every script and unloads them.
        /// </summary>
        public static void Abort()
        {
            foreach (Script script in scripts)
            {
                script.RaiseAborted();
            }
            scripts.Clear();
        }

        /// <summary>
        /// Applies a player action between ticks; false when there is no such action.
        /// </summary>
        public static bool Act(string action)
        {
            Ped player = Game.Player.Character;
            switch (action)
            {
                case "pause":
                    Game.IsPaused = !Game.IsPaused;
                    Show("IsPaused = " + Game.IsPaused);
                    return true;

                case "mission":
                    Game.MissionFlag = !Game.MissionFlag;
                    Show("MissionFlag = " + Game.MissionFlag);
                    return true;

                case "die":
                    player.Health = 0;
                    return true;

                case "revive":
                    player.Health = player.MaxHealth;
                    return true;

                case "car":
                    Vehicle car = Nearest(World.GetAllVehicles(), player);
                    if (car != null)
                        player.Enter(car);
                    else
                        Show("No vehicle in the world");
                    return true;

                case "horse":
                    Ped horse = Nearest(World.GetAllPeds().Where(p => p.Model.IsHorse && !p.IsDead), player);
                    if (horse != null)
                        player.Mount(horse);
                    else
                        Show("No living horse in the world");
                    return true;

                case "exit":
                    player.Leave();
                    return true;
            }
            return false;
        }

        private static T Nearest<T>(IEnumerable<T> entities, Ped player) where T : Entity
        {
            return entities.OrderBy(e => e.Position.DistanceTo(player.Position)).FirstOrDefault();
        }

        internal static void Show(string line)
        {
            Console.WriteLine(line);
        }
    }
}
