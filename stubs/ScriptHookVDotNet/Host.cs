// Stand-in for the game and its .NET script host (ScriptHookVDotNet, API v2), for running scripts
// here without the game. This file is the host's side: it creates the scripts, runs the frames,
// and keeps the world and what the screen shows in memory. The example and the tests drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
	public static class Host
	{
		// Each frame moves the game time on by this many milliseconds.
		public const int FrameTime = 20;
		// A speech line plays this long, counted from the frame after it was asked for.
		public const int SpeechTime = 2000;

		static readonly Dictionary<Keys, Control> Bindings = new Dictionary<Keys, Control>
		{
			{ Keys.E, Control.Context }, { Keys.Space, Control.Jump }, { Keys.Oemtilde, Control.EnterCheatCode },
			{ Keys.Up, Control.FrontendUp }, { Keys.Down, Control.FrontendDown },
			{ Keys.Return, Control.FrontendAccept }, { Keys.Back, Control.FrontendCancel },
		};

		public static int Frame, GameTime;
		public static List<Script> Scripts;
		public static List<Entity> Entities;
		public static List<Blip> Blips;
		public static Camera RenderingCamera;
		public static Player Player;
		internal static Control? JustPressed;
		internal static int NextHandle;

		// What the game showed, kept until the reader clears it.
		public static List<string> Notifications, Speech, Sounds;
		// What was asked for in the last frame.
		public static string HelpText;
		public static List<string> Texts, Markers;
		internal static string SubtitleText;
		internal static int SubtitleUntil;
		public static string Subtitle => GameTime < SubtitleUntil ? SubtitleText : null;

		// On-screen keyboard status: 0 open, 1 confirmed, 2 cancelled (both for the frame after), 3 not active.
		internal static int KeyboardStatus, KeyboardFrame;
		internal static string KeyboardText;

		static Host()
		{
			Reset();
		}

		/// <summary>
		/// Starts a new world with no scripts.
		/// </summary>
		public static void Reset()
		{
			Frame = GameTime = NextHandle = SubtitleUntil = 0;
			Scripts = new List<Script>();
			Entities = new List<Entity>();
			Blips = new List<Blip>();
			Notifications = new List<string>();
			Speech = new List<string>();
			Sounds = new List<string>();
			Texts = new List<string>();
			Markers = new List<string>();
			RenderingCamera = null;
			HelpText = KeyboardText = null;
			KeyboardStatus = 3;
			Player = new Player { Character = World.CreatePed("player_zero", Vector3.Zero) };
		}

		/// <summary>
		/// Creates each script class of the assembly, as the host does with the dlls in scripts/.
		/// </summary>
		public static void Start(Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
			{
				Activator.CreateInstance(type);
			}
		}

		/// <summary>
		/// Runs one frame: the key pressed in it raises KeyDown, then each script's Tick is due.
		/// </summary>
		public static void RunFrame(Keys key = Keys.None)
		{
			Frame++;
			GameTime += FrameTime;
			HelpText = null;
			Texts.Clear();
			Markers.Clear();
			JustPressed = Bindings.TryGetValue(key, out Control control) ? control : (Control?)null;
			if (key == Keys.Oemtilde)
			{
				KeyboardStatus = 0;
			}
			else if (KeyboardStatus == 0 && (key == Keys.Back || key == Keys.Escape))
			{
				CloseKeyboard(2);
			}
			foreach (Script script in Scripts.ToArray())
			{
				if (key != Keys.None)
				{
					script.RaiseKeyDown(key);
				}
				if (GameTime >= script.NextTick)
				{
					script.NextTick = GameTime + script.Interval;
					script.RaiseTick();
				}
			}
			JustPressed = null;
		}

		public static void Run(int ms)
		{
			for (int end = GameTime + ms; GameTime < end; )
			{
				RunFrame();
			}
		}

		/// <summary>
		/// The key is pressed in one frame, then 100 ms pass.
		/// </summary>
		public static void Press(Keys key)
		{
			RunFrame(key);
			Run(100);
		}

		/// <summary>
		/// Types the text into the open on-screen keyboard and confirms it, then 100 ms pass.
		/// </summary>
		public static void Type(string text)
		{
			if (KeyboardStatus == 0)
			{
				KeyboardText = text;
				CloseKeyboard(1);
			}
			Run(100);
		}

		static void CloseKeyboard(int status)
		{
			KeyboardStatus = status;
			KeyboardFrame = Frame + 1;
		}

		internal static void Speak(Ped ped, string line)
		{
			// A ped that is still speaking, or about to, drops the new line.
			if (GameTime < ped.SpeechUntil)
			{
				return;
			}
			ped.SpeechFrame = Frame;
			ped.SpeechUntil = GameTime + FrameTime + SpeechTime;
			Speech.Add(ped + ": " + line);
		}

		internal static bool IsSpeaking(Ped ped)
		{
			return Frame > ped.SpeechFrame && GameTime < ped.SpeechUntil;
		}
	}

	public abstract class Script
	{
		internal int NextTick;

		protected Script()
		{
			Host.Scripts.Add(this);
		}

		public event EventHandler Tick;
		public event KeyEventHandler KeyDown;
		public int Interval { get; set; }

		/// <summary>
		/// Lets ms of game time pass while the calling script waits.
		/// </summary>
		public static void Wait(int ms)
		{
			Host.GameTime += ms;
		}

		internal void RaiseTick()
		{
			Tick?.Invoke(this, EventArgs.Empty);
		}

		internal void RaiseKeyDown(Keys key)
		{
			KeyDown?.Invoke(this, new KeyEventArgs(key));
		}
	}

	public sealed class ScriptSettings
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Reads an ini file of [sections] and key=value lines; '\' is taken as a folder separator.
		/// A missing file gives empty settings.
		/// </summary>
		public static ScriptSettings Load(string filename)
		{
			ScriptSettings settings = new ScriptSettings();
			string path = filename.Replace('\\', Path.DirectorySeparatorChar);
			string section = "";
			foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
			{
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
				}
				else if (equals > 0)
				{
					settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			return settings;
		}

		public string GetValue(string section, string name, string defaultvalue)
		{
			return values.TryGetValue(section + "]" + name, out string value) ? value : defaultvalue;
		}
	}
}
