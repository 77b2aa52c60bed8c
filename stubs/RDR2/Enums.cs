// Stand-in for the game's hash and flag types. Model, vehicle and ammo hashes are cast in from
// the script's own numbers; WeaponHash lists the weapons that the script hands out.
namespace RDR2
{
    public enum PedHash : uint
    {
    }

    public enum VehicleHash : uint
    {
    }

    public enum AmmoType : uint
    {
    }

    public enum WeaponHash : uint
    {
        Unarmed = 0xA2719263,
        Hatchet = 0x09E12A01,
        Pistol = 0x8580C63E,
        Revolver = 0x7BBD1FF6,
        Repeater = 0xA84762EC,
        Shotgun = 0x6DFA071B,
        Sniper = 0x53944780,
        Rifle = 0x772C8DD6,
        Dynamite = 0xA64DAA5E
    }

    public enum LeaveVehicleFlags
    {
        None = 0
    }

    public enum RelationshipGroup : uint
    {
        None = 0,
        Civilian = 1
    }
}
