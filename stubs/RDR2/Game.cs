// Stand-in for the game's state as the script host shows it to scripts: one player, the flags
// that the host's player actions toggle, and the script globals in real memory.
using System.Runtime.InteropServices;
using RDR2.Math;

namespace RDR2
{
    public static class Game
    {
        public static Player Player { get; private set; }
        public static bool MissionFlag { get; internal set; }
        public static bool IsPaused { get; internal set; }
        public static bool IsLoading => false;
        /// <summary>
        /// A fixed 60 in this stub, while the script host measures the game's actual frame rate.
        /// </summary>
        public static float FPS => 60f;
        public static GlobalCollection Globals { get; } = new GlobalCollection();

        internal static void Reset()
        {
            MissionFlag = false;
            IsPaused = false;
            World.Reset();
            Model.Reset();
            Native.Function.Reset();
            Player = new Player(World.CreatePed((PedHash)0xB69710u, new Vector3(0f, 0f, 0f), 0f, true, true));
        }
    }

    public class Player
    {
        private static int money = 0;
        private bool invincible = false;

        internal Player(Ped character)
        {
            money = 0;
            Character = character;
            character.MaxHealth = 600;
            character.Health = 600;
            character.Weapons.Give((uint)WeaponHash.Revolver, 36, true, true);
        }

        public static int Money
        {
            get { return money; }
            set
            {
                if (money != value)
                    ScriptHost.Show("Money = " + value);
                money = value;
            }
        }

        public int Handle => 0;
        public Ped Character { get; }
        public bool IsDead => Character.IsDead;
        public bool CanControlCharacter => true;

        public bool IsInvincible
        {
            get { return invincible; }
            set
            {
                if (invincible != value)
                    ScriptHost.Show("IsInvincible = " + value);
                invincible = value;
            }
        }

        internal Ped LastMount { get; set; }

        public void DisableFiringThisFrame(bool toggle)
        {
            ScriptHost.Show("DisableFiringThisFrame(" + toggle + ")");
        }

        public void SetSuperJumpThisFrame()
        {
            ScriptHost.Show("SetSuperJumpThisFrame()");
        }

        public override string ToString()
        {
            return "Player";
        }
    }

    /// <summary>
    /// The script globals: one 8-byte slot each, large enough for the indices the script uses.
    /// </summary>
    public unsafe class GlobalCollection
    {
        private const int count = 2000000;
        private readonly ulong* memory = (ulong*)NativeMemory.AllocZeroed(count, sizeof(ulong));

        public GlobalVariable this[int index] => new GlobalVariable(index, memory + index);
    }

    public unsafe class GlobalVariable
    {
        private readonly int index;

        internal GlobalVariable(int index, ulong* address)
        {
            this.index = index;
            MemoryAddress = address;
        }

        public ulong* MemoryAddress { get; }

        public void SetInt(int value)
        {
            *(int*)MemoryAddress = value;
            ScriptHost.Show("Global " + index + " = " + value);
        }
    }
}
