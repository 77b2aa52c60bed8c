// Stand-in for the game's entities: plain state that keeps what is set and prints each change.
using System;
using System.Collections.Generic;
using RDR2.Math;

namespace RDR2
{
    public class Entity
    {
        private Vector3 position;
        private int health;
        private bool frozen = false;

        internal Entity(int handle, Model model, Vector3 position, float heading, int maxHealth)
        {
            Handle = handle;
            Model = model;
            this.position = position;
            Heading = heading;
            MaxHealth = maxHealth;
            health = maxHealth;
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public float Heading { get; }
        public Vector3 Velocity { get; internal set; }
        public int MaxHealth { get; internal set; }
        public bool IsDead => health <= 0;

        public virtual Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                ScriptHost.Show(this + " Position = " + value);
            }
        }

        public Vector3 ForwardVector
        {
            get
            {
                float radians = Heading * MathF.PI / 180f;
                return new Vector3(-MathF.Sin(radians), MathF.Cos(radians), 0f);
            }
        }

        public int Health
        {
            get { return health; }
            set
            {
                if (health != value)
                    ScriptHost.Show(this + " Health = " + value);
                health = value;
            }
        }

        public bool FreezePosition
        {
            set
            {
                if (frozen != value)
                    ScriptHost.Show(this + " FreezePosition = " + value);
                frozen = value;
            }
        }

        public void ApplyForce(Vector3 force)
        {
            Velocity += force;
            ScriptHost.Show(this + " Velocity = " + Velocity);
        }

        public void Delete()
        {
            World.Remove(this);
            ScriptHost.Show(this + " deleted");
        }

        public override string ToString()
        {
            return GetType().Name + " " + Handle;
        }
    }

    public class Ped : Entity
    {
        internal readonly int[] cores = { 100, 100, 100 };
        internal readonly int[] attributePoints = new int[3];
        internal readonly List<uint> components = new List<uint>();
        internal uint outfit = 0u;

        internal Ped(int handle, Model model, Vector3 position, float heading) : base(handle, model, position, heading, 100)
        {
            Task = new Tasks(this);
            Weapons = new WeaponCollection(this);
        }

        public bool IsHuman => Model.IsHuman;
        public bool IsPlayer => Game.Player != null && Game.Player.Character == this;
        public Vehicle CurrentVehicle { get; private set; }
        public Ped CurrentMount { get; private set; }
        public bool IsOnMount => CurrentMount != null;
        /// <summary>
        /// Always false in this stub, while the game reports a ped that is getting into a vehicle.
        /// </summary>
        public bool IsGettingIntoAVehicle => false;
        public Tasks Task { get; }
        public WeaponCollection Weapons { get; }
        public RelationshipGroup RelationshipGroup => RelationshipGroup.Civilian;

        /// <summary>
        /// A rider is where its mount or vehicle is.
        /// </summary>
        public override Vector3 Position
        {
            get { return CurrentMount?.Position ?? CurrentVehicle?.Position ?? base.Position; }
            set { base.Position = value; }
        }

        public bool IsInVehicle()
        {
            return CurrentVehicle != null;
        }

        public void SetConfigFlag(int flag, bool value)
        {
            ScriptHost.Show(this + " SetConfigFlag(" + flag + ", " + value + ")");
        }

        public void ApplyDamage(int damage)
        {
            if (IsPlayer && Game.Player.IsInvincible)
                return;

            ScriptHost.Show(this + " takes " + damage + " damage");
            Health = System.Math.Max(0, Health - damage);
        }

        /// <summary>
        /// A new model comes with its own look; one that is not human holds no weapon.
        /// </summary>
        internal void SetModel(Model model)
        {
            Model = model;
            outfit = 0u;
            components.Clear();
            Array.Clear(attributePoints);
            ScriptHost.Show(this + " Model = " + model);
            if (!model.IsHuman)
                Weapons.RemoveAllButUnarmed();
        }

        internal void Enter(Vehicle vehicle)
        {
            Leave();
            CurrentVehicle = vehicle;
            ScriptHost.Show(this + " gets into " + vehicle);
        }

        internal void Mount(Ped horse)
        {
            Leave();
            CurrentMount = horse;
            if (IsPlayer)
                Game.Player.LastMount = horse;
            ScriptHost.Show(this + " mounts " + horse);
        }

        internal void Leave()
        {
            Entity ridden = (Entity)CurrentMount ?? CurrentVehicle;
            if (ridden == null)
                return;

            base.Position = ridden.Position;
            CurrentMount = null;
            CurrentVehicle = null;
            ScriptHost.Show(this + " leaves " + ridden);
        }
    }

    public class Vehicle : Entity
    {
        internal Vehicle(int handle, Model model, Vector3 position, float heading) : base(handle, model, position, heading, 1000)
        {
        }

        public bool IsDriveable => !IsDead;

        public void Repair()
        {
            Health = MaxHealth;
            ScriptHost.Show(this + " repaired");
        }

        /// <summary>
        /// Only prints here and leaves the position as it is, while the game moves the vehicle down
        /// onto the ground.
        /// </summary>
        public void PlaceOnGround()
        {
            ScriptHost.Show(this + " placed on the ground");
        }
    }

    public class Tasks
    {
        private readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void WanderAround()
        {
            ScriptHost.Show(ped + " wanders around");
        }

        public void ClearAll()
        {
            ScriptHost.Show(ped + " clears its tasks");
        }

        public void FightAgainst(Ped target)
        {
            ScriptHost.Show(ped + " fights " + target);
        }

        public void ExitVehicle(Vehicle vehicle, LeaveVehicleFlags flags)
        {
            if (ped.CurrentVehicle == vehicle)
                ped.Leave();
        }

        public void DismountAnimal(Ped mount)
        {
            if (ped.CurrentMount == mount)
                ped.Leave();
        }
    }
}
