// Stand-in for the game's native functions. The natives whose results the script reads back keep
// plain state here; every call that changes the game is printed with its arguments.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace RDR2.Native
{
    public static class Function
    {
        private const uint sunny = 0x614A1F91;

        private static uint weather;
        private static uint nextWeather;
        private static float transition;
        private static int wantedLevel;
        private static int deadEyeLevel;
        private static float camHeading;

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            return (T)Convert.ChangeType(Invoke(hash, arguments), typeof(T), CultureInfo.InvariantCulture);
        }

        internal static void Reset()
        {
            weather = nextWeather = sunny;
            transition = 0f;
            wantedLevel = 0;
            deadEyeLevel = 0;
            camHeading = 0f;
        }

        /// <summary>
        /// Reads are answered from the state and print nothing; every other call is printed.
        /// </summary>
        private static unsafe object Invoke(Hash hash, InputArgument[] args)
        {
            switch (hash)
            {
                // Always false here, unlike the game, which reports an arrest that is under way.
                case Hash.IS_PLAYER_BEING_ARRESTED:
                    return false;
                case Hash.IS_MODEL_A_HORSE:
                    return new Model(args[0].Int).IsHorse;
                case Hash.GET_ATTRIBUTE_CORE_VALUE:
                    return args[0].Ped.cores[args[1].Int];
                case Hash.GET_ATTRIBUTE_POINTS:
                    return args[0].Ped.attributePoints[args[1].Int];
                case Hash.GET_PED_OUTFIT_PRESET:
                    return args[0].Ped.outfit;
                case Hash.GET_NUM_COMPONENTS_IN_PED_MODEL_SETTING:
                    return args[0].Ped.components.Count;
                case Hash.GET_COMPONENT_AT_INDEX:
                    return args[0].Ped.components[args[1].Int];
                case Hash.GET_PLAYER_WANTED_RIGHT:
                    return wantedLevel;
                case Hash.GET_MAX_SPECIAL_ABILITY_UNLOCKED:
                    return deadEyeLevel;
                case Hash.GET_GAMEPLAY_CAM_RELATIVE_HEADING:
                    return camHeading;
                case Hash.GET_PLAYERS_LAST_MOUNT:
                    return Game.Player.LastMount?.Handle ?? 0;
                case Hash.GET_MOUNT_IS_IN_VEHICLE:
                case Hash.GET_MOUNT_IS_ON_VEHICLE:
                    return 0;
                case Hash.GET_AMMO_IN_PED_WEAPON:
                    return args[0].Ped.Weapons[args[1].UInt]?.Ammo ?? 0;
                case Hash.GET_AMMO_IN_CLIP:
                    *(int*)args[1].Pointer = args[0].Ped.Weapons[args[2].UInt]?.AmmoInClip ?? 0;
                    return true;
                case Hash.GET_WEATHER_TYPE_TRANSITION:
                    *(uint*)args[0].Pointer = weather;
                    *(uint*)args[1].Pointer = nextWeather;
                    *(float*)args[2].Pointer = transition;
                    return 0;
            }

            ScriptHost.Show(hash + "(" + string.Join(", ", (object[])args) + ")");

            switch (hash)
            {
                case Hash.SET_ATTRIBUTE_CORE_VALUE:
                    args[0].Ped.cores[args[1].Int] = args[2].Int;
                    break;
                case Hash.SET_ATTRIBUTE_POINTS:
                    args[0].Ped.attributePoints[args[1].Int] = args[2].Int;
                    break;
                case Hash._SET_PED_OUTFIT_PRESET:
                    args[0].Ped.outfit = args[1].UInt;
                    break;
                case Hash.ADD_SHOP_PED_COMPONENT_TO_CACHE_WITH_PRESET:
                case Hash.APPLY_SHOP_ITEM_TO_PED:
                    args[0].Ped.components.Add(args[1].UInt);
                    break;
                case Hash.SET_PLAYER_WANTED_LEVEL:
                    wantedLevel = args[1].Int;
                    break;
                case Hash.SET_MAX_SPECIAL_ABILITY_UNLOCKED:
                    deadEyeLevel = args[1].Int;
                    break;
                case Hash.SET_GAMEPLAY_CAM_RELATIVE_HEADING:
                    camHeading = args[0].Float;
                    break;
                case Hash.SET_WEATHER_TYPE:
                    weather = nextWeather = args[0].UInt;
                    transition = 0f;
                    break;
                case Hash.REQUEST_MODEL:
                    Model.Request(args[0].Int);
                    break;
                case Hash.SET_PLAYER_MODEL:
                    Game.Player.Character.SetModel(new Model(args[1].Int));
                    break;
                case Hash.REVIVE_INJURED_PED:
                    args[0].Ped.Health = args[0].Ped.MaxHealth;
                    break;
                case Hash.REMOVE_AMMO_FROM_PED_BY_TYPE:
                    args[0].Ped.Weapons.RemoveAmmo((AmmoType)args[1].UInt, args[2].Int);
                    break;
                case Hash.SET_AMMO_IN_CLIP:
                    args[0].Ped.Weapons[args[1].UInt].AmmoInClip = args[2].Int;
                    break;
                case Hash.PLAY_PED_AMBIENT_SPEECH_NATIVE:
                    // The params start with two pointers to zero-ended byte strings: the speech and the voice.
                    IntPtr* speech = (IntPtr*)args[1].Pointer;
                    ScriptHost.Show("Speech: " + Marshal.PtrToStringUTF8(speech[0]) + " in voice " + Marshal.PtrToStringUTF8(speech[1]));
                    break;
            }
            return 0;
        }
    }

    /// <summary>
    /// One argument of a native call: a number, flag, text, player, ped or pointer.
    /// </summary>
    public class InputArgument
    {
        private readonly object value;

        private InputArgument(object value)
        {
            this.value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(double value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);
        public static implicit operator InputArgument(Ped value) => new InputArgument(value);
        public static unsafe implicit operator InputArgument(int* value) => new InputArgument((IntPtr)value);
        public static unsafe implicit operator InputArgument(uint* value) => new InputArgument((IntPtr)value);
        public static unsafe implicit operator InputArgument(float* value) => new InputArgument((IntPtr)value);

        internal int Int => unchecked((int)UInt);
        internal uint UInt => value is int number ? unchecked((uint)number) : Convert.ToUInt32(value, CultureInfo.InvariantCulture);
        internal float Float => Convert.ToSingle(value, CultureInfo.InvariantCulture);
        internal unsafe void* Pointer => (void*)(IntPtr)value;

        /// <summary>
        /// The ped itself, or the ped whose handle this is.
        /// </summary>
        internal Ped Ped => value as Ped ?? World.Get(Int) as Ped;

        public override string ToString()
        {
            if (value is IntPtr pointer)
                return "0x" + pointer.ToString("X");
            if (value is string text)
                return "\"" + text + "\"";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
