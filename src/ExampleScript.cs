/*
 * Two plain data holders whose public fields are filled by their constructors: a timer record and
 * a weapon record, neither doing anything beyond storing values.
 */
using RDR2;

namespace ExampleScript
{
    public class TimerEntry
    {
        public string code;
        public int dur;
        public int id;
        /// <summary>
        /// Starts false; the constructor does not set it.
        /// </summary>
        public bool paused = false;

        public TimerEntry(int i, string c, int d)
        {
            id = i;
            code = c;
            dur = d;
        }
    }
    public class WeaponEntry
    {
        public WeaponHash hash;
        public int ammo;
        public int clip;
        public bool equipped;
        public WeaponEntry(WeaponHash h, int a, int c, bool e)
        {
            hash = h;
            ammo = a;
            clip = c;
            equipped = e;
        }
    }
}
