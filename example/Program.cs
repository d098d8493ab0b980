using System;
using System.Windows.Forms;
using GTA;

namespace Example
{
    // Does the game's part: builds a small world, creates the script, presses T and runs frames.
    class Program
    {
        static void Main()
        {
            Ped player = new Ped("player", PedType.CivMale, new Vector3(0f, 0f, 0f), 0f);
            Game.LocalPlayer = new Player(player);
            // The target stands 4 units ahead, facing away, so must turn to face the player.
            Game.LocalPlayer.Target = new Ped("Anna (civilian)", PedType.CivFemale, new Vector3(0f, 4f, 0f), 0f);
            new Ped("Carl (cop, has not spotted the player)", PedType.Cop, new Vector3(0f, 20f, 0f), 0f);
            new Ped("Bob (civilian)", PedType.CivMale, new Vector3(-8f, 5f, 0f), 120f);
            new Ped("Vito (gang member in a car)", PedType.GangItalian, new Vector3(15f, -5f, 0f), 290f).CurrentVehicle = new Vehicle();

            ExecutePed.Main script = new ExecutePed.Main();
            Console.WriteLine("-- attack key held, T pressed");
            Game.HeldKeys.Add(GameKey.Attack);
            script.PressKey(Keys.T);
            for (int frame = 1; frame <= 5; frame++)
            {
                Console.WriteLine("-- frame " + frame);
                script.RunFrame();
            }
            Console.WriteLine("-- attack key released");
            Game.HeldKeys.Remove(GameKey.Attack);
            script.RunFrame();
            Console.WriteLine("Wanted level: " + Game.LocalPlayer.WantedLevel);
        }
    }
}
