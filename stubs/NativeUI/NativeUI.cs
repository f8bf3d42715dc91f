// Small working replacement for the NativeUI menu library, for running here: menus that the game's
// frontend controls move, select and close, drawn as lines of text on the game's screen. Only the
// members that AnimalArk calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using GTA;

namespace NativeUI
{
	public delegate void IndexChangedEvent(UIMenu sender, int newIndex);
	public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
	public delegate void MenuCloseEvent(UIMenu sender);

	public class MenuPool
	{
		readonly List<UIMenu> menus = new List<UIMenu>();

		public void Add(UIMenu menu)
		{
			menus.Add(menu);
		}

		public bool IsAnyMenuOpen()
		{
			return menus.Any(m => m.Visible);
		}

		/// <summary>
		/// Each visible menu takes this frame's controls, then is drawn if it is still open.
		/// </summary>
		public void ProcessMenus()
		{
			foreach (UIMenu menu in menus.Where(m => m.Visible).ToList())
			{
				menu.ProcessControl();
				menu.Draw();
			}
		}
	}

	public class UIMenu
	{
		public string AUDIO_LIBRARY = "HUD_FRONTEND_DEFAULT_SOUNDSET";
		public bool Visible;
		public event IndexChangedEvent OnIndexChange;
		public event ItemSelectEvent OnItemSelect;
		public event MenuCloseEvent OnMenuClose;
		readonly string subtitle;
		readonly Point offset;
		readonly List<UIMenuItem> items = new List<UIMenuItem>();
		readonly List<InstructionalButton> buttons = new List<InstructionalButton>();
		bool buttonsDisabled;
		int selection;

		public UIMenu(string title, string subtitle, Point offset)
		{
			this.subtitle = subtitle;
			this.offset = offset;
		}

		public void AddItem(UIMenuItem item)
		{
			items.Add(item);
		}

		public void RefreshIndex()
		{
			selection = 0;
		}

		// The screen shows text only: the banner and the menu's width are not drawn.
		public void SetMenuWidthOffset(int widthOffset) { }
		public void SetBannerType(string spritePath) { }
		public void SetBannerType(UIResRectangle rectangle) { }

		public void DisableInstructionalButtons(bool disable)
		{
			buttonsDisabled = disable;
		}

		public void AddInstructionalButton(InstructionalButton button)
		{
			buttons.Add(button);
		}

		internal void ProcessControl()
		{
			bool up = Game.IsControlJustPressed(0, GTA.Control.FrontendUp);
			if (up || Game.IsControlJustPressed(0, GTA.Control.FrontendDown))
			{
				selection = (selection + (up ? items.Count - 1 : 1)) % items.Count;
				Game.PlaySound("NAV_UP_DOWN", AUDIO_LIBRARY);
				OnIndexChange?.Invoke(this, selection);
			}
			else if (Game.IsControlJustPressed(0, GTA.Control.FrontendAccept))
			{
				Game.PlaySound("SELECT", AUDIO_LIBRARY);
				OnItemSelect?.Invoke(this, items[selection], selection);
			}
			else if (Game.IsControlJustPressed(0, GTA.Control.FrontendCancel))
			{
				Visible = false;
				Game.PlaySound("BACK", AUDIO_LIBRARY);
				OnMenuClose?.Invoke(this);
			}
		}

		/// <summary>
		/// Draws the subtitle, the items with their right labels and a mark on the selected one, the
		/// selected item's description and the instructional buttons bound to it or to no item.
		/// </summary>
		internal void Draw()
		{
			if (!Visible)
			{
				return;
			}
			UIMenuItem selected = items[selection];
			List<string> lines = new List<string> { subtitle };
			lines.AddRange(items.Select(i => (i == selected ? "> " : "  ") + i.Text + (i.RightLabel == null ? "" : "  " + i.RightLabel)));
			lines.Add(selected.Description);
			if (!buttonsDisabled)
			{
				lines.Add(string.Join("  ", buttons.Where(b => b.Item == null || b.Item == selected).Select(b => "[" + b.Key + "] " + b.Text)));
			}
			int y = offset.Y;
			foreach (string line in lines.Where(l => !string.IsNullOrEmpty(l)))
			{
				new UIText(line, new Point(offset.X, y += 38), 0.35f).Draw();
			}
		}
	}

	public class UIMenuItem
	{
		public string Text, Description;
		internal string RightLabel;

		public UIMenuItem(string text, string description = "")
		{
			Text = text;
			Description = description;
		}

		public void SetRightLabel(string label)
		{
			RightLabel = label;
		}
	}

	public class InstructionalButton
	{
		internal readonly string Key, Text;
		internal UIMenuItem Item;

		public InstructionalButton(string keystring, string text)
		{
			Key = keystring;
			Text = text;
		}

		public InstructionalButton(GTA.Control control, string text) : this(control.ToString(), text) { }

		public void BindToItem(UIMenuItem item)
		{
			Item = item;
		}
	}

	// A coloured rectangle; the text screen does not draw it.
	public class UIResRectangle
	{
		public UIResRectangle(Point position, Size size, Color color) { }
	}

	public class Sprite
	{
		/// <summary>
		/// Writes the assembly's embedded resource out to a file in the temp folder and returns its path.
		/// </summary>
		public static string WriteFileFromResources(Assembly yourAssembly, string fullResourceName)
		{
			string path = Path.Combine(Path.GetTempPath(), fullResourceName);
			using (Stream resource = yourAssembly.GetManifestResourceStream(fullResourceName) ?? throw new ArgumentException("No embedded resource " + fullResourceName))
			using (FileStream file = File.Create(path))
			{
				resource.CopyTo(file);
			}
			return path;
		}
	}
}
