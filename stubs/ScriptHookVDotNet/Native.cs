// Stand-in for the game and its .NET script host (ScriptHookVDotNet, API v2), for running scripts
// here without the game: the game's native functions that AnimalArk calls, worked on the world
// that Host keeps in memory.
using System;
using System.Linq;

namespace GTA.Native
{
	/// <summary>
	/// Members take sequential values from 0 here, unlike ScriptHookVDotNet, where each member's
	/// value is the native's hash.
	/// </summary>
	public enum Hash
	{
		CLONE_PED, DISPLAY_HELP_TEXT_THIS_FRAME, GET_HASH_KEY, GET_ONSCREEN_KEYBOARD_RESULT, GET_PLAYER_GROUP,
		HIDE_HELP_TEXT_THIS_FRAME, HIDE_HUD_AND_RADAR_THIS_FRAME, IS_ANY_SPEECH_PLAYING, IS_PED_COMPONENT_VARIATION_VALID,
		PLAY_PED_AMBIENT_SPEECH_NATIVE, PLAY_PED_AMBIENT_SPEECH_WITH_VOICE_NATIVE, REMOVE_PED_FROM_GROUP, REQUEST_ANIM_SET,
		REQUEST_MODEL, SET_AUDIO_FLAG, SET_BLIP_NAME_FROM_TEXT_FILE, SET_CURRENT_PED_WEAPON, SET_PED_AS_GROUP_MEMBER,
		SET_PED_COMBAT_ATTRIBUTES, SET_PED_COMPONENT_VARIATION, SET_PED_MOVEMENT_CLIPSET, SET_PED_NEVER_LEAVES_GROUP,
		SET_PED_STRAFE_CLIPSET, UPDATE_ONSCREEN_KEYBOARD,
	}

	/// <summary>
	/// Only int, bool, string, Entity, Player and Blip convert here; ScriptHookVDotNet's
	/// InputArgument also takes float and other types.
	/// </summary>
	public sealed class InputArgument
	{
		internal readonly object Value;

		InputArgument(object value)
		{
			Value = value;
		}

		public static implicit operator InputArgument(int value) => new InputArgument(value);
		public static implicit operator InputArgument(bool value) => new InputArgument(value);
		public static implicit operator InputArgument(string value) => new InputArgument(value);
		public static implicit operator InputArgument(Entity value) => new InputArgument(value);
		public static implicit operator InputArgument(Player value) => new InputArgument(value);
		public static implicit operator InputArgument(Blip value) => new InputArgument(value);
	}

	public static class Function
	{
		public static void Call(Hash hash, params InputArgument[] arguments)
		{
			Invoke(hash, arguments.Select(a => a.Value).ToArray());
		}

		public static T Call<T>(Hash hash, params InputArgument[] arguments)
		{
			object result = Invoke(hash, arguments.Select(a => a.Value).ToArray());
			return result is T value ? value : (T)Convert.ChangeType(result, typeof(T));
		}

		static object Invoke(Hash hash, object[] a)
		{
			switch (hash)
			{
				case Hash.GET_HASH_KEY:
					return new Model((string)a[0]).Hash;
				case Hash.GET_PLAYER_GROUP:
					return ((Player)a[0]).Group;
				case Hash.SET_PED_AS_GROUP_MEMBER:
					((Ped)a[0]).Group = (int)a[1];
					break;
				case Hash.REMOVE_PED_FROM_GROUP:
					((Ped)a[0]).Group = 0;
					break;
				case Hash.CLONE_PED:
					Ped source = (Ped)a[0];
					Ped clone = World.CreatePed(source.Model, source.Position, source.Heading);
					foreach (var component in source.Components)
					{
						clone.Components.Add(component.Key, component.Value);
					}
					return clone;
				case Hash.IS_PED_COMPONENT_VARIATION_VALID:
					// Each slot has drawables 0 to 2, each with textures 0 to 2.
					return (int)a[2] < 3 && (int)a[3] < 3;
				case Hash.SET_PED_COMPONENT_VARIATION:
					((Ped)a[0]).Components[(int)a[1]] = a[2] + "/" + a[3];
					break;
				case Hash.PLAY_PED_AMBIENT_SPEECH_NATIVE:
				case Hash.PLAY_PED_AMBIENT_SPEECH_WITH_VOICE_NATIVE:
					Host.Speak((Ped)a[0], (string)a[1]);
					break;
				case Hash.IS_ANY_SPEECH_PLAYING:
					return Host.IsSpeaking((Ped)a[0]);
				case Hash.DISPLAY_HELP_TEXT_THIS_FRAME:
					Host.HelpText = (string)a[0];
					break;
				case Hash.HIDE_HELP_TEXT_THIS_FRAME:
					Host.HelpText = null;
					break;
				case Hash.SET_BLIP_NAME_FROM_TEXT_FILE:
					((Blip)a[0]).Name = (string)a[1];
					break;
				case Hash.UPDATE_ONSCREEN_KEYBOARD:
					return Host.KeyboardStatus == 0 || Host.Frame == Host.KeyboardFrame ? Host.KeyboardStatus : 3;
				case Hash.GET_ONSCREEN_KEYBOARD_RESULT:
					return Host.KeyboardText;
			}
			// The other natives only stream models and animations, hide the HUD or set flags.
			return null;
		}
	}
}
