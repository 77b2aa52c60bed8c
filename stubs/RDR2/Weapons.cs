// Stand-in for a ped's weapons: what it holds, its ammo and the weapon in hand.
using System.Collections.Generic;

namespace RDR2
{
    /// <summary>
    /// Weapons sit in one list per ped. Its first entry, the unarmed weapon, is what Current falls
    /// back to and is kept by RemoveAllButUnarmed. Changes are printed, not applied to a game. Give
    /// loads at most six rounds into the clip whatever the weapon. In the game, clip size depends
    /// on the weapon. A weapon missing from the table gets the default AmmoType.
    /// </summary>
    public class WeaponCollection
    {
        private static readonly Dictionary<WeaponHash, AmmoType> ammoTypes = new Dictionary<WeaponHash, AmmoType>
        {
            [WeaponHash.Pistol] = (AmmoType)0x0D05319Fu,
            [WeaponHash.Revolver] = (AmmoType)0x7DF4D025u,
            [WeaponHash.Repeater] = (AmmoType)0x64356159u,
            [WeaponHash.Rifle] = (AmmoType)0xB0B80B9Au,
            [WeaponHash.Sniper] = (AmmoType)0x90083D3Bu,
            [WeaponHash.Shotgun] = (AmmoType)0x1C9D6E9Du
        };

        private readonly Ped owner;
        private readonly List<Weapon> held = new List<Weapon>();

        internal WeaponCollection(Ped owner)
        {
            this.owner = owner;
            held.Add(new Weapon(owner, WeaponHash.Unarmed, 0, 0, 0));
            Current = held[0];
        }

        public Weapon Current { get; private set; }

        public Weapon this[uint hash] => held.Find(w => (uint)w.Hash == hash);

        public bool HasWeapon(uint hash)
        {
            return this[hash] != null;
        }

        /// <summary>
        /// Adds the weapon with this ammo, its clip full when loaded, and takes it in hand when
        /// asked.
        /// </summary>
        public void Give(uint hash, int ammo, bool equip, bool loaded)
        {
            WeaponHash weaponHash = (WeaponHash)hash;
            ammoTypes.TryGetValue(weaponHash, out AmmoType ammoType);
            Weapon weapon = new Weapon(owner, weaponHash, ammoType, ammo, loaded ? System.Math.Min(ammo, 6) : 0);
            held.Add(weapon);
            ScriptHost.Show(owner + " given " + weapon + " with " + ammo + " rounds");
            if (equip)
            {
                Current = weapon;
                ScriptHost.Show(owner + " holds " + weapon);
            }
        }

        public void Remove(Weapon weapon)
        {
            held.Remove(weapon);
            ScriptHost.Show(owner + " loses " + weapon);
            if (Current == weapon)
                Current = held[0];
        }

        internal void RemoveAllButUnarmed()
        {
            while (held.Count > 1)
            {
                Remove(held[1]);
            }
        }

        internal void RemoveAmmo(AmmoType ammoType, int amount)
        {
            foreach (Weapon weapon in held.FindAll(w => w.AmmoType == ammoType && w.Hash != WeaponHash.Unarmed))
            {
                weapon.Ammo = System.Math.Max(0, weapon.Ammo - amount);
            }
        }
    }

    public class Weapon
    {
        private readonly Ped owner;
        private int ammo;
        private int ammoInClip;

        internal Weapon(Ped owner, WeaponHash hash, AmmoType ammoType, int ammo, int ammoInClip)
        {
            this.owner = owner;
            Hash = hash;
            AmmoType = ammoType;
            this.ammo = ammo;
            this.ammoInClip = ammoInClip;
        }

        public WeaponHash Hash { get; }
        public AmmoType AmmoType { get; }

        public int Ammo
        {
            get { return ammo; }
            set
            {
                if (ammo != value)
                    ScriptHost.Show(owner + " " + this + " Ammo = " + value);
                ammo = value;
            }
        }

        public int AmmoInClip
        {
            get { return ammoInClip; }
            set
            {
                if (ammoInClip != value)
                    ScriptHost.Show(owner + " " + this + " AmmoInClip = " + value);
                ammoInClip = value;
            }
        }

        public override string ToString()
        {
            return Hash.ToString();
        }
    }
}
