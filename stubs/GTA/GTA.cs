// Stand-in for the game and its .NET script API (namespace GTA), so that the script builds and runs
// outside the game: a world of people in memory, where each order given to a person is kept on them
// as the last thing they did and written to the console. Script.Wait returns at once; PressKey and
// RunFrame do the game's part (a key press, a frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public delegate void KeyPressDelegate();

    public enum PedType { CivMale, CivFemale, Cop, Fireman, Medic, Bum, Criminal, Dealer, Prostitute, GangAlbanian, GangBiker1, GangBiker2, GangItalian, GangRussian1, GangRussian2, GangIrish, GangJamaican, GangAfricanAmerican, GangKorean, GangChineseJapanese, GangPuertoRican }
    public enum Relationship { Hate }
    public enum Weapon { Unarmed, Pistol, Time }
    public enum AnimationFlags { Unknown06 }
    public enum GameKey { Attack }

    public class Script
    {
        readonly Dictionary<Keys, KeyPressDelegate> boundKeys = new Dictionary<Keys, KeyPressDelegate>();

        public event EventHandler Tick;

        public void BindKey(Keys key, KeyPressDelegate method)
        {
            boundKeys[key] = method;
        }

        public void Wait(int ms)
        {
        }

        public void PressKey(Keys key)
        {
            KeyPressDelegate method;
            if (boundKeys.TryGetValue(key, out method)) method();
        }

        public void RunFrame()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        public float DistanceTo(Vector3 other)
        {
            return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
        }
    }

    public class Vehicle
    {
    }

    public class AnimationSet
    {
        public readonly string Name;

        public AnimationSet(string name)
        {
            Name = name;
        }
    }

    public static class Game
    {
        public static Player LocalPlayer;
        public static readonly HashSet<GameKey> HeldKeys = new HashSet<GameKey>();

        public static bool Exists(Ped ped)
        {
            return ped != null && World.Peds.Contains(ped);
        }

        public static void DisplayText(string text)
        {
            Console.WriteLine(text);
        }

        public static bool isGameKeyPressed(GameKey key)
        {
            return HeldKeys.Contains(key);
        }
    }

    public static class World
    {
        public static readonly List<Ped> Peds = new List<Ped>();

        public static Ped[] GetPeds(Vector3 position, float radius)
        {
            return Peds.Where(ped => ped.Position.DistanceTo(position) <= radius).ToArray();
        }
    }

    public class Player
    {
        public Ped Character, Target;
        public int WantedLevel;

        public Player(Ped character)
        {
            Character = character;
        }

        public Ped GetTargetedPed()
        {
            return Target;
        }
    }

    // A person joins the world when made; headings are in degrees, 0 facing +Y and 90 facing +X.
    public class Ped
    {
        public readonly string Name;
        public PedType PedType;
        public Vector3 Position;
        public float Heading;
        public bool isAliveAndWell = true, isGettingIntoAVehicle, isShooting, WantedByPolice;
        public Vehicle CurrentVehicle;
        public readonly WeaponCollection Weapons = new WeaponCollection();
        public readonly Euphoria Euphoria;
        public readonly Tasks Task;
        public string LastAction;

        public Ped(string name, PedType type, Vector3 position, float heading)
        {
            Name = name; PedType = type; Position = position; Heading = heading;
            Euphoria = new Euphoria(this);
            Task = new Tasks(this);
            World.Peds.Add(this);
        }

        public bool isInVehicle()
        {
            return CurrentVehicle != null;
        }

        public void ChangeRelationship(int group, Relationship level)
        {
            Do("changes relationship to group " + group + ": " + level);
        }

        public void SayAmbientSpeech(string speech)
        {
            Do("says " + speech);
        }

        internal void Do(string action)
        {
            LastAction = action;
            Console.WriteLine(Name + " " + action);
        }

        internal float HeadingTo(Ped other)
        {
            double degrees = Math.Atan2(other.Position.X - Position.X, other.Position.Y - Position.Y) * 180.0 / Math.PI;
            return (float)((degrees + 360.0) % 360.0);
        }

        // Whether the other stands within the given degrees either side of this person's heading.
        internal bool Faces(Ped other, float degrees)
        {
            return Math.Abs((HeadingTo(other) - Heading + 540f) % 360f - 180f) <= degrees;
        }
    }

    public class WeaponCollection
    {
        public Weapon CurrentType;
    }

    public class Euphoria
    {
        public readonly BodyBalance BodyBalance;

        public Euphoria(Ped ped)
        {
            BodyBalance = new BodyBalance(ped);
        }
    }

    public class BodyBalance
    {
        readonly Ped ped;

        public BodyBalance(Ped ped)
        {
            this.ped = ped;
        }

        public void Start(int duration)
        {
            ped.Do("gets up");
        }
    }

    public class Tasks
    {
        readonly Ped ped;

        public Tasks(Ped ped)
        {
            this.ped = ped;
        }

        /// <summary>
        /// These tasks only record and print the order at once. TurnTo alone changes the person,
        /// setting the heading instantly, whereas the game's tasks are carried out by the person
        /// over time.
        /// </summary>
        public void TurnTo(Ped other)
        {
            ped.Heading = ped.HeadingTo(other);
            ped.Do("turns to face " + other.Name);
        }

        public void PlayAnimation(AnimationSet set, string name, float speed, AnimationFlags flags)
        {
            ped.Do("plays " + set.Name + "/" + name);
        }

        public void FightAgainst(Ped other)
        {
            ped.Do("fights " + other.Name);
        }

        public void FleeFromChar(Ped other)
        {
            ped.Do("flees from " + other.Name);
        }

        public void CruiseWithVehicle(Vehicle vehicle, float speed, bool obeyTrafficLaws)
        {
            ped.Do("drives off");
        }

        public void UseMobilePhone(int duration)
        {
            ped.Do("uses the phone");
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        // HAS_CHAR_SPOTTED_CHAR_IN_FRONT (ped, other) sees 90 degrees either side; IS_CHAR_FACING_CHAR
        // (ped, other, degrees) the given degrees.
        public static T Call<T>(string name, params object[] args)
        {
            // Any name other than HAS_CHAR_SPOTTED_CHAR_IN_FRONT is treated here as a facing check
            // that reads args[2] as the degrees, and no native runs, unlike the game's
            // Function.Call, which runs the native of that name.
            float degrees = name == "HAS_CHAR_SPOTTED_CHAR_IN_FRONT" ? 90f : Convert.ToSingle(args[2]);
            return (T)(object)((Ped)args[0]).Faces((Ped)args[1], degrees);
        }
    }
}
