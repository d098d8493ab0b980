/*
 * Lets the player press T to make a nearby targeted person turn to face them, drop to their knees
 * and turn hostile, then keeps watching that person on every tick while the Attack key is held.
 * ExecutePed checks the target, runs the turn and kneel, then attaches Main_Tick and stores the
 * person in fucked. Main_Tick calls Witness so that onlookers react. It ends the hold when the
 * person is gone, Attack is released or the player moves away. fucked and policeCalled are shared
 * between these steps, and every exit path resets both.
 */
using System;
using GTA;
using System.Windows.Forms;

namespace ExecutePed
{
    public class Main : Script
    {
        /// <summary>
        /// Holds the "drop_knees" clip that ExecutePed plays on the person being held.
        /// </summary>
        public static AnimationSet executeAnimSet;
        public Random random;
        /// <summary>
        /// Limits each hold to one police call by a civilian witness; every path that ends the hold
        /// sets it back to false.
        /// </summary>
        public bool policeCalled = false;
        /// <summary>
        /// The person being held. It is not null only while Main_Tick is attached, and while it is
        /// set, T does nothing.
        /// </summary>
        public Ped fucked;

        /// <summary>
        /// Returns true for cops and for every gang type listed, and false for all other types.
        /// </summary>
        bool PedHostile(Ped ped)
        {
            return (ped.PedType == PedType.GangAlbanian || ped.PedType == PedType.GangBiker1
                        || ped.PedType == PedType.Cop
                        || ped.PedType == PedType.GangAfricanAmerican || ped.PedType == PedType.GangChineseJapanese
                        || ped.PedType == PedType.GangIrish
                       || ped.PedType == PedType.GangJamaican || ped.PedType == PedType.GangKorean
                            || ped.PedType == PedType.GangPuertoRican || ped.PedType == PedType.GangRussian2
                             || ped.PedType == PedType.GangItalian
                                || ped.PedType == PedType.GangRussian1)
                   || ped.PedType == PedType.GangBiker2;
        }

        public Main()
        {
            BindKey(Keys.T, new KeyPressDelegate(this.ExecutePed));
            executeAnimSet = new AnimationSet("missray6");
            random = new Random();
        }

        /// <summary>
        /// Scans people within 40 units of criminal and makes each living one who has spotted
        /// criminal in front of them react. A cop can end the scan early by returning.
        /// </summary>
        void Witness(Ped criminal, Ped victim)
        {
            Ped[] peds = World.GetPeds(criminal.Position, 40.0f);
            foreach (Ped ped in peds)
            {
                if (!(Game.Exists(ped)))
                {
                    continue;
                }

                if (ped == criminal || ped == victim || !(ped.isAliveAndWell) || !(GTA.Native.Function.Call<bool>("HAS_CHAR_SPOTTED_CHAR_IN_FRONT", ped, criminal)))
                {
                    continue;
                }

                // When the player is the criminal, a wanted level of 3 or more means no one
                // reports.
                if (criminal == Game.LocalPlayer.Character)
                {
                    if (Game.LocalPlayer.WantedLevel < 3)
                    {
                        if (ped.PedType == PedType.Cop)
                        {
                            Game.LocalPlayer.WantedLevel = 3;
                            return;
                        }
                        // random.Next(1, 11) gives 1 to 10, and only 1, 2 or 3 pass, so each
                        // eligible witness calls with about a 30% chance.
                        if ((ped.PedType == PedType.CivFemale || ped.PedType == PedType.CivMale || ped.PedType == PedType.Fireman || ped.PedType == PedType.Medic) && !policeCalled && (random.Next(1, 11) < 4))
                        {
                            Game.DisplayText("Police being called...");                            
                            ped.Task.UseMobilePhone(3000);
                            // Pauses the script so the 3000 ms phone task can play out before the
                            // wanted level is raised.
                            Wait(4000);
                            policeCalled = true;
                            Game.LocalPlayer.WantedLevel = 3;
                        }
                    }
                }
                else
                {
                    if (ped.PedType == PedType.Cop)
                    {
                        ped.WantedByPolice = true;
                        return;
                    }
                }
                // People of the same type as the victim who are cops or gang members fight back;
                // everyone else drives off if they are in a vehicle, or runs away.
                if (ped.PedType == victim.PedType && PedHostile(ped))
                {
                    if (criminal == Game.LocalPlayer.Character) ped.ChangeRelationship(0, Relationship.Hate);
                    ped.Task.FightAgainst(criminal);
                }
                else
                {
                    if (ped.isInVehicle()) ped.Task.CruiseWithVehicle(ped.CurrentVehicle, 70f, false);
                    else ped.Task.FleeFromChar(criminal);
                }
            }
        }
        /// <summary>
        /// Runs once per tick during a hold and ends it in three ways, each of which detaches this
        /// handler and clears fucked.
        /// </summary>
        void Main_Tick(object sender, EventArgs e)
        {
            // Once the held person is gone or no longer alive and well, the handler detaches
            // itself, resets the phone-call flag and lets go of the person for the next hold.
            if (!(Game.Exists(fucked)) || !(fucked.isAliveAndWell))
            {
                policeCalled = false;
                Tick -= new EventHandler(Main_Tick);
                fucked = null;
            }
            else
            {
                // Releasing Attack lets the person go. Ordinary civilian types run away and shout
                // for help. Anyone holding a weapon other than Unarmed or Time fights the player,
                // and the rest run away.
                if (!(Game.isGameKeyPressed(GameKey.Attack)))
                {
                    policeCalled = false;
                    fucked.Euphoria.BodyBalance.Start(1);
                    Tick -= new EventHandler(Main_Tick);
                    Wait(10);
                    if (fucked.PedType == PedType.CivFemale || fucked.PedType == PedType.CivMale || fucked.PedType == PedType.Fireman || fucked.PedType == PedType.Medic || fucked.PedType == PedType.Bum || fucked.PedType == PedType.Criminal || fucked.PedType == PedType.Dealer || fucked.PedType == PedType.Prostitute)
                    {
                        fucked.Task.FleeFromChar(Game.LocalPlayer.Character);
                        fucked.SayAmbientSpeech("HELP");
                    }
                    else
                    {
                        // Only raises the wanted level: a cop released at wanted level 1 makes it
                        // 3, while level 4 stays at 4.
                        Game.LocalPlayer.WantedLevel = (fucked.PedType == PedType.Cop && Game.LocalPlayer.WantedLevel < 3) ? 3 : Game.LocalPlayer.WantedLevel;
                        if (fucked.Weapons.CurrentType != Weapon.Unarmed && fucked.Weapons.CurrentType != Weapon.Time)
                        {
                            fucked.Task.FightAgainst(Game.LocalPlayer.Character);
                        }
                        else
                        {
                            fucked.Task.FleeFromChar(Game.LocalPlayer.Character);
                        }
                    }                    
                    fucked = null;
                }
                else
                {
                    // Moving more than 10 units away ends the hold with no reaction task given to
                    // the person.
                    if (Game.LocalPlayer.Character.Position.DistanceTo(fucked.Position) > 10f)
                    {
                        policeCalled = false;
                        fucked.Euphoria.BodyBalance.Start(1);
                        Tick -= new EventHandler(Main_Tick);                        
                        fucked = null;
                    }
                    else Witness(Game.LocalPlayer.Character, fucked);
                }
            }
        }
        void ExecutePed()
        {
            // One person is held at a time, so T does nothing until the watch on them ends.
            if (fucked != null)
                return;
            Ped ped = Game.LocalPlayer.GetTargetedPed();
            if (!(Game.Exists(ped)))
                return;
            if (!(ped.isAliveAndWell))
                return;
            if (ped.isInVehicle())
                return;
            if (ped.isGettingIntoAVehicle)
                return;
            if (ped.isShooting)
                return;
            // The reach is 10 units if the person has already spotted the player in front of them,
            // and 5 otherwise.
            if (Game.LocalPlayer.Character.Position.DistanceTo(ped.Position) > (GTA.Native.Function.Call<bool>("HAS_CHAR_SPOTTED_CHAR_IN_FRONT", ped, Game.LocalPlayer.Character) ? 10 : 5))
                return;

            Game.LocalPlayer.Character.SayAmbientSpeech("PULL_GUN");
            ped.SayAmbientSpeech("SHOCKED");

            // Keeps the person turning each frame until they face the player within 40, or their
            // heading comes within 15 of the reverse of the player's heading.
            while (!GTA.Native.Function.Call<bool>("IS_CHAR_FACING_CHAR", ped, Game.LocalPlayer.Character, 40))
            {
                float targetHeading = 0f;
                ped.Task.TurnTo(Game.LocalPlayer.Character);
                // Reverses the player's heading: 250 becomes 70, and 90 becomes 270.
                if (Game.LocalPlayer.Character.Heading > 180.0f)
                {
                    targetHeading = Game.LocalPlayer.Character.Heading - 180.0f;
                }
                else
                {
                    targetHeading = Game.LocalPlayer.Character.Heading + 180.0f;
                }

                // The gap is taken across the 0/360 wrap, so headings on either side of it, such
                // as 355 against 5, count as close here.
                if (Math.Abs((ped.Heading - targetHeading + 540.0f) % 360.0f - 180.0f) < 15.0f)
                {
                    break;
                }

                // If the person drifts more than 5 units away while turning, the hold is abandoned
                // before anything is stored.
                if (ped.Position.DistanceTo(Game.LocalPlayer.Character.Position) > 5.0f)
                {
                    ped = null;
                    return;
                }
                // Yields one frame so the turn task can advance before the next check.
                Wait(0);
            }
            ped.Task.PlayAnimation(executeAnimSet, "drop_knees", 1.0f, AnimationFlags.Unknown06);
            ped.ChangeRelationship(0, Relationship.Hate);
            // Gives the kneel clip two seconds before the per-tick watch starts.
            Wait(2000);
            Tick += new EventHandler(Main_Tick);
            fucked = ped;
            ped.SayAmbientSpeech("GUN_RUN");
        }
    }
}
