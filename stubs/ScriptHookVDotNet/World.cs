// Stand-in for the game and its .NET script host (ScriptHookVDotNet, API v2), for running scripts
// here without the game: the world, its entities and the screen, kept in memory by Host. Only the
// members that AnimalArk and the NativeUI replacement call are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GTA.Math;

namespace GTA
{
	public enum Control { Context, Jump, EnterCheatCode, FrontendUp, FrontendDown, FrontendAccept, FrontendCancel }
	// Scripts give blip sprites by number.
	public enum BlipSprite { }
	public enum MarkerType { UpsideDownCone }
	public enum WeaponHash { Unarmed }

	public static class World
	{
		public static Camera RenderingCamera
		{
			get { return Host.RenderingCamera; }
			set { Host.RenderingCamera = value; }
		}

		public static Blip CreateBlip(Vector3 position)
		{
			Blip blip = new Blip { Position = position };
			Host.Blips.Add(blip);
			return blip;
		}

		public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
		{
			Ped ped = new Ped(model) { Position = position, Heading = heading };
			Host.Entities.Add(ped);
			return ped;
		}

		public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov)
		{
			return new Camera { Position = position };
		}

		/// <summary>
		/// With the script cameras gone, the game renders through its own camera again.
		/// </summary>
		public static void DestroyAllCameras()
		{
			Host.RenderingCamera = null;
		}

		/// <summary>
		/// The peds within radius of the given ped, leaving that ped out.
		/// </summary>
		public static Ped[] GetNearbyPeds(Ped ped, float radius)
		{
			return Host.Entities.OfType<Ped>().Where(e => e != ped && GetDistance(e.Position, ped.Position) <= radius).ToArray();
		}

		public static Vehicle GetClosestVehicle(Vector3 position, float radius)
		{
			return GetClosest(position, Host.Entities.OfType<Vehicle>().Where(e => GetDistance(e.Position, position) <= radius).ToArray());
		}

		public static T GetClosest<T>(Vector3 position, params T[] spatials) where T : Entity
		{
			return spatials.OrderBy(e => GetDistance(e.Position, position)).FirstOrDefault();
		}

		public static float GetDistance(Vector3 origin, Vector3 destination)
		{
			float x = origin.X - destination.X, y = origin.Y - destination.Y, z = origin.Z - destination.Z;
			return (float)System.Math.Sqrt(x * x + y * y + z * z);
		}

		/// <summary>
		/// The stand-in has no terrain: its ground is the plane z = 0.
		/// </summary>
		public static float GetGroundHeight(Vector3 position)
		{
			return 0f;
		}

		public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color)
		{
			Host.Markers.Add(type + " at " + pos);
		}
	}

	public static class Game
	{
		public static Player Player => Host.Player;
		public static int GameTime => Host.GameTime;

		public static bool IsControlJustPressed(int index, Control control)
		{
			return Host.JustPressed == control;
		}

		// The stand-in draws no picture, so fading it does nothing.
		public static void FadeScreenOut(int time) { }
		public static void FadeScreenIn(int time) { }

		public static void PlaySound(string soundFile, string soundSet)
		{
			Host.Sounds.Add(soundSet + " " + soundFile);
		}
	}

	public static class UI
	{
		public static void Notify(string message)
		{
			Host.Notifications.Add(message);
		}

		public static void ShowSubtitle(string message)
		{
			Host.SubtitleText = message;
			Host.SubtitleUntil = Host.GameTime + 2500;
		}
	}

	/// <summary>
	/// Text drawn in this frame. The stand-in keeps the caption only, in drawing order.
	/// </summary>
	public class UIText
	{
		readonly string caption;

		public UIText(string caption, Point position, float scale)
		{
			this.caption = caption;
		}

		public void Draw()
		{
			Host.Texts.Add(caption);
		}
	}

	public sealed class Player
	{
		public Ped Character;
		public int Money, WantedLevel;
		// The player's group is led by the player's character and named by its handle.
		public int Group => Character.Handle;
	}

	public abstract class Entity
	{
		public readonly int Handle = ++Host.NextHandle;
		public Model Model;
		public Vector3 Position;
		public float Heading;
		public int Health = 200, MaxHealth = 200;
		public bool FreezePosition, IsInvincible, IsVisible = true;
		public Blip CurrentBlip { get; internal set; }
		public bool IsDead => Health <= 0;

		public bool Exists()
		{
			return Host.Entities.Contains(this);
		}

		public void Delete()
		{
			CurrentBlip?.Remove();
			Host.Entities.Remove(this);
		}

		// The stand-in's world never cleans up an entity on its own.
		public void MarkAsNoLongerNeeded() { }

		public Blip AddBlip()
		{
			CurrentBlip = World.CreateBlip(Position);
			CurrentBlip.Entity = this;
			return CurrentBlip;
		}

		public override string ToString()
		{
			return Model + "#" + Handle;
		}
	}

	public sealed class Ped : Entity
	{
		public readonly Tasks Task;
		public readonly WeaponCollection Weapons = new WeaponCollection();
		public int RelationshipGroup, Group;
		public bool AlwaysKeepTask;
		public string CurrentTask;
		// Component slot to "drawable/texture".
		public readonly SortedDictionary<int, string> Components = new SortedDictionary<int, string>();
		internal int SpeechFrame, SpeechUntil;

		public Ped(Model model)
		{
			Model = model;
			Task = new Tasks(this);
		}
	}

	public sealed class Vehicle : Entity { }

	public sealed class Tasks
	{
		readonly Ped ped;

		internal Tasks(Ped ped)
		{
			this.ped = ped;
		}

		public void FightAgainst(Ped target) => ped.CurrentTask = "fight against " + target;
		public void FightAgainstHatedTargets(float radius) => ped.CurrentTask = "fight hated targets within " + radius;
		public void GoTo(Vector3 position) => ped.CurrentTask = "go to " + position;
		public void LookAt(Entity target) => ped.CurrentTask = "look at " + target;
		public void ClearAllImmediately() => ped.CurrentTask = null;
	}

	public sealed class WeaponCollection
	{
		// The stand-in's peds carry no weapons.
		public void Give(WeaponHash weapon, int ammoCount, bool equipNow, bool isAmmoLoaded) { }
	}

	public sealed class Blip
	{
		public Vector3 Position;
		public Entity Entity;
		public BlipSprite Sprite;
		public bool IsShortRange, IsFriendly;
		public float Scale = 1f;
		public string Name;

		public void SetAsFriendly()
		{
			IsFriendly = true;
		}

		public void Remove()
		{
			Host.Blips.Remove(this);
			if (Entity != null)
			{
				Entity.CurrentBlip = null;
			}
		}
	}

	public sealed class Camera
	{
		public Vector3 Position;
		public Entity Target;

		public void PointAt(Entity target)
		{
			Target = target;
		}
	}

	public struct Model
	{
		static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
		public readonly int Hash;

		public Model(int hash)
		{
			Hash = hash;
		}

		/// <summary>
		/// The game's own hash of the name: Jenkins' one-at-a-time hash of the name in lower case.
		/// </summary>
		public Model(string name)
		{
			uint hash = 0;
			foreach (char c in name.ToLowerInvariant())
			{
				hash += c;
				hash += hash << 10;
				hash ^= hash >> 6;
			}
			hash += hash << 3;
			hash ^= hash >> 11;
			hash += hash << 15;
			Hash = (int)hash;
			Names[Hash] = name;
		}

		public static implicit operator Model(int hash) => new Model(hash);
		public static implicit operator Model(string name) => new Model(name);

		public override string ToString()
		{
			return Names.TryGetValue(Hash, out string name) ? name : Hash.ToString();
		}
	}
}

namespace GTA.Math
{
	public struct Vector3
	{
		public static readonly Vector3 Zero = new Vector3();
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
		}
	}
}
