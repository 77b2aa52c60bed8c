// Stand-in for the game world: the entities that exist, created, found and blown up.
using System.Collections.Generic;
using System.Linq;
using RDR2.Math;

namespace RDR2
{
    /// <summary>
    /// AddExplosion here only sets health to zero for entities within the radius, sparing an
    /// invincible player, and ignores cameraShake. The game's explosion deals real damage and
    /// shakes the camera.
    /// </summary>
    public static class World
    {
        private static readonly List<Entity> entities = new List<Entity>();
        private static int nextHandle = 1;

        public static Ped CreatePed(PedHash model, Vector3 position, float heading, bool isNetworked, bool isScriptHostPed)
        {
            return Add(new Ped(nextHandle++, new Model(model), position, heading));
        }

        public static Vehicle CreateVehicle(VehicleHash model, Vector3 position, float heading)
        {
            return Add(new Vehicle(nextHandle++, new Model((int)model), position, heading));
        }

        public static Ped[] GetAllPeds()
        {
            return entities.OfType<Ped>().ToArray();
        }

        public static Vehicle[] GetAllVehicles()
        {
            return entities.OfType<Vehicle>().ToArray();
        }

        /// <summary>
        /// Kills every entity within the radius; an invincible player takes no damage.
        /// </summary>
        public static void AddExplosion(Vector3 position, int type, float radius, float cameraShake)
        {
            ScriptHost.Show("Explosion " + type + " at " + position + ", radius " + radius);
            foreach (Entity entity in entities.Where(e => e.Position.DistanceTo(position) <= radius))
            {
                if (!(entity is Ped ped && ped.IsPlayer && Game.Player.IsInvincible))
                    entity.Health = 0;
            }
        }

        internal static Entity[] GetAllEntities()
        {
            return entities.ToArray();
        }

        internal static Entity Get(int handle)
        {
            return entities.Find(e => e.Handle == handle);
        }

        internal static void Remove(Entity entity)
        {
            entities.Remove(entity);
        }

        internal static void Reset()
        {
            entities.Clear();
            nextHandle = 1;
        }

        private static T Add<T>(T entity) where T : Entity
        {
            entities.Add(entity);
            ScriptHost.Show(entity + " created at " + entity.Position + " with model " + entity.Model);
            return entity;
        }
    }
}
