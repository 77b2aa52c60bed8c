// Stand-in for the game's models: loaded from REQUEST_MODEL until released. The horse and animal
// hashes are the ones that the script spawns and changes into; every other model is human.
using System.Collections.Generic;

namespace RDR2
{
    public class Model
    {
        private static readonly HashSet<int> loaded = new HashSet<int>();

        private static readonly HashSet<uint> horses = new HashSet<uint>
        {
            2331569696u, 3844913586u, 1792770814u, 2615308499u, 3044868499u, 3976688506u, 1883159941u, 55096099u,
            3836569440u, 3850356320u, 705691988u, 746627200u, 3266891371u, 2130094044u, 3265689970u, 604357666u,
            3154316677u, 2740139642u, 2295768478u, 84224102u, 1496579364u, 2771210176u, 3891496972u, 1576849913u,
            3369743360u, 2747528390u, 2268702249u, 3659727738u, 3708068671u, 937246805u, 3675834923u, 2853822945u,
            3611375277u, 1544366970u, 337109765u, 2577292751u, 549900435u, 2574715445u, 766293155u, 1825358734u,
            1138427579u, 2147082926u, 506887890u, 687445866u, 861505058u, 1593035738u, 2938541550u, 2534283137u,
            3746952678u, 1800725969u, 2903819373u, 3648506912u, 3113805827u, 2652482150u, 2808262365u, 1139858530u,
            3241327312u, 3353233433u, 3210570132u, 3719207658u, 2576867136u, 979093383u, 1760888205u, 291878635u,
            3475269784u, 1705182311u, 2398128611u, 4216693514u, 2231677610u, 4047701352u, 2778747694u, 3029936376u,
            2024948086u, 1696286663u, 2678679733u, 2413811478u, 3647946950u, 3339729584u, 2448647570u, 4167555044u,
            2952807993u, 3874368011u, 3140560508u, 2030804811u, 1230359523u, 3256530825u, 3231829565u, 96930969u,
            808655744u, 917402668u, 3380255174u, 3696050027u, 478986344u, 3114539687u, 43825738u, 2119038574u,
            2145697477u, 107013696u, 3033152690u, 1066034872u, 36009259u, 802784330u, 2601097096u, 2695284288u,
            1072019803u, 1074477367u, 4209077091u, 2627177651u, 1048964673u, 446670976u, 3567511317u, 2120708491u,
            2370561502u, 3768798163u, 1861665605u, 900144280u
        };

        private static readonly HashSet<uint> animals = new HashSet<uint>
        {
            2402686849u, 730092646u, 1654513481u, 2331361960u, 1462895032u, 2231784221u, 4244282910u, 1087552700u,
            2615308499u, 3196525352u, 3753204865u, 846659001u
        };

        public Model(PedHash hash) : this((int)hash)
        {
        }

        internal Model(int hash)
        {
            Hash = hash;
        }

        public static implicit operator Model(PedHash hash)
        {
            return new Model(hash);
        }

        public int Hash { get; }
        public bool IsLoaded => loaded.Contains(Hash);
        internal bool IsHorse => horses.Contains((uint)Hash);
        internal bool IsHuman => !IsHorse && !animals.Contains((uint)Hash);

        public void MarkAsNoLongerNeeded()
        {
            if (loaded.Remove(Hash))
                ScriptHost.Show("Model " + this + " released");
        }

        internal static void Request(int hash)
        {
            if (loaded.Add(hash))
                ScriptHost.Show("Model " + new Model(hash) + " loaded");
        }

        internal static void Reset()
        {
            loaded.Clear();
        }

        public override string ToString()
        {
            return ((uint)Hash).ToString("X");
        }
    }
}
