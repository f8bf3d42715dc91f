// Does the script host's part for AnimalArk on the stand-in in stubs/: creates the script as the host
// would, lets the game's frames run, and reads commands from standard input, one a line. After each
// command it prints what the game showed meanwhile.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;

static class Program
{
	/// <summary>
	/// Last help text, subtitle and menu printed, so Do prints only changes; menu starts as "" so a
	/// closed menu is not reported at start, while help and subtitle start null like Host's.
	/// </summary>
	static string help, subtitle, menu = "";

	static void Main()
	{
		// Makes float.Parse read "1.5" with a dot, and formats numbers in the status lines the
		// same way whatever the machine's locale.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		// Starting inside Do prints any exception from a script's constructor, along with what the
		// scripts showed while starting.
		Do(() => Host.Start(typeof(AnimalArk).Assembly));
		for (string line; (line = Console.ReadLine()) != null; )
		{
			// Splits only at the first space: "goto 1 2 3" gives "goto" and "1 2 3".
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			// Blank or all-space lines give "" as the first word and are skipped.
			if (words[0] != "")
			{
				Do(() => Command(words[0], words.Length > 1 ? words[1] : ""));
			}
		}
	}

	static void Command(string command, string argument)
	{
		Ped player = Game.Player.Character;
		string[] numbers = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// A missing or non-numeric argument throws here, and Do prints the exception instead of
		// ending the loop.
		float Number(int index) => float.Parse(numbers[index]);
		switch (command)
		{
			case "goto":
				player.Position = new Vector3(Number(0), Number(1), Number(2));
				break;
			case "money":
				Game.Player.Money = (int)Number(0);
				break;
			case "wanted":
				Game.Player.WantedLevel = (int)Number(0);
				break;
			case "ped":
				// The new ped appears 3 units along X from the player.
				World.CreatePed("a_m_y_hipster_01", new Vector3(player.Position.X + 3f, player.Position.Y, player.Position.Z));
				break;
			case "hurt":
				// Only peds whose Group equals the player's group number are hurt; the amount is
				// truncated, so "hurt 2.9" takes 2.
				foreach (Ped ped in Host.Entities.OfType<Ped>().Where(p => p.Group == Game.Player.Group))
				{
					ped.Health -= (int)Number(0);
				}
				break;
			case "type":
				Host.Type(argument);
				// type, wait and status return early because Host.Type and Host.Run already let
				// time pass, and status only reads.
				return;
			case "wait":
				Host.Run((int)Number(0));
				return;
			case "status":
				Status();
				return;
			default:
				// Any other word is taken as a key name, case-insensitively: "return" gives
				// Keys.Return, and "Up" gives Keys.Up. An unknown name throws ArgumentException,
				// which Do prints.
				Host.Press((Keys)Enum.Parse(typeof(Keys), command, true));
				return;
		}
		// Lets 100 ms of frames run after a change, so the scripts react before Do reports.
		Host.Run(100);
	}

	static void Do(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			Console.WriteLine("exception: " + e);
		}
		Host.Notifications.ForEach(n => Console.WriteLine("notification: " + n.Replace("\n", " / ")));
		Host.Speech.ForEach(s => Console.WriteLine("speech: " + s));
		Host.Sounds.ForEach(s => Console.WriteLine("sound: " + s));
		// Host keeps these lists until the reader clears them, so clearing after printing makes
		// each line print once.
		Host.Notifications.Clear();
		Host.Speech.Clear();
		Host.Sounds.Clear();
		// Host clears HelpText at the start of each frame, so this is the help text the last frame
		// asked for.
		if (Host.HelpText != help)
		{
			Console.WriteLine("help text: " + ((help = Host.HelpText) ?? "none"));
		}
		if (Host.Subtitle != subtitle)
		{
			Console.WriteLine("subtitle: " + ((subtitle = Host.Subtitle) ?? "none"));
		}
		// Host.Texts holds the lines drawn in the last frame; no lines give "" and print "menu:
		// closed".
		string drawn = string.Join(Environment.NewLine + "  ", Host.Texts);
		if (drawn != menu)
		{
			Console.WriteLine((menu = drawn) == "" ? "menu: closed" : "menu:" + Environment.NewLine + "  " + drawn);
		}
	}

	static void Status()
	{
		Player p = Game.Player;
		Console.WriteLine($"player: at {p.Character.Position}, money {p.Money}, wanted level {p.WantedLevel}, frozen {p.Character.FreezePosition}, invincible {p.Character.IsInvincible}");
		Camera camera = World.RenderingCamera;
		// Host.RenderingCamera is null until a script camera is set, and again after
		// DestroyAllCameras.
		Console.WriteLine(camera == null ? "camera: the game's own" : $"camera: at {camera.Position}, pointed at {camera.Target}");
		foreach (Ped ped in Host.Entities.OfType<Ped>())
		{
			Console.WriteLine($"ped {ped}: at {ped.Position}, heading {ped.Heading:0.###}, health {ped.Health}/{ped.MaxHealth}, dead {ped.IsDead}, frozen {ped.FreezePosition}, "
				+ $"visible {ped.IsVisible}, in player's group {ped.Group == p.Group}, task {ped.CurrentTask ?? "none"}, "
				+ $"components [{string.Join(" ", ped.Components.Select(c => c.Key + ":" + c.Value))}], blip {ped.CurrentBlip != null}");
		}
		foreach (Blip blip in Host.Blips)
		{
			Console.WriteLine($"blip: sprite {(int)blip.Sprite}, short range {blip.IsShortRange}, name {blip.Name ?? "none"}, scale {blip.Scale}, "
				+ $"friendly {blip.IsFriendly}, " + (blip.Entity != null ? "on ped " + blip.Entity : "at " + blip.Position));
		}
	}
}
