/*
 * Runs a pet shop at a fixed map spot as a ScriptHookVDotNet script, with NativeUI menus. Each
 * tick draws the shop marker and blip, prompts the player standing within 1 unit of the entrance,
 * and warns off wanted players through an invisible megaphone ped. Pressing the context control
 * there fades into a scripted camera scene with a freshly spawned shopkeeper and opens one of two
 * menus: an animal showcase if the player has no pet, or a food and donate menu if they do. Menu
 * handlers mostly set flags such as IsBought and IsDonate, and OnTick turns those flags into the
 * fade-out, cloning, teleport and cleanup sequences. An owned pet joins the player's group and
 * takes orders from a separate menu opened by a key from the ini file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;
using NativeUI;

/// <summary>
/// The constructor hooks OnTick and OnKeyDown and builds all menus, so every ped, camera and timer
/// field below starts unset until the player first enters the shop.
/// </summary>
public class AnimalArk : Script
{
	/// <summary>
	/// Holds all three menus; OnTick calls ProcessMenus on it every tick, and IsAnyMenuOpen on it
	/// gates shop entry, help text and the goodbye sequence.
	/// </summary>
	MenuPool MenuPool = new MenuPool();
	private UIMenu AnimalArkShopUI;
	private UIMenu AnimalArkShopUIPet;
	private UIMenu PetInteractionMenu;
	/// <summary>
	/// Created on each shop entry and released on every exit path through World.DestroyAllCameras.
	/// </summary>
	private Camera ShopCamera;
	/// <summary>
	/// Spawned on each entry and deleted on each exit; it is the speaker for greetings, banter,
	/// sale and insult lines.
	/// </summary>
	private Ped Shopkeeper;
	/// <summary>
	/// Created once, the first time the player comes within 100 units, and only used as the speaker
	/// of the megaphone warning.
	/// </summary>
	private Ped ShopVoice;
	/// <summary>
	/// Replaced by ShowCaseAnimalModel on every highlight change; on purchase OnTick clones it into
	/// Pet, so whatever model and variations it holds then become the pet.
	/// </summary>
	private Ped ShowcaseAnimal;
	/// <summary>
	/// Handlers dereference this directly, so it must be set before any path that runs only while
	/// HasPet is true; the purchase sequence in OnTick is what assigns it.
	/// </summary>
	private Ped Pet;
	private Vector3 ShopLocation;
	private Blip ShopBlip;
	/// <summary>
	/// Key name read from the ini; OnKeyDown parses it into a Keys value on each key press.
	/// </summary>
	private string interKey;
	private ScriptSettings Config;

	/// <summary>
	/// Set by the Donate item and consumed in OnTick, which deletes the pet once the shopkeeper
	/// stops talking.
	/// </summary>
	private bool IsDonate = false;
    /// <summary>
    /// Set by BuyEventHandler after payment; OnTick runs the handover sequence and clears it.
    /// </summary>
    private bool IsBought = false;
	/// <summary>
	/// Guards the one-time model and clipset requests at the end of OnTick.
	/// </summary>
	private bool IsLoaded = false;
	/// <summary>
	/// Set when the cheat entry control is pressed; while true Animals4FreeCheat polls the
	/// on-screen keyboard each tick.
	/// </summary>
	private bool IsCheatConsoleOpen = false;
	/// <summary>
	/// When true, purchases and food skip Pay and price labels read FREE; toggled only by
	/// Animals4FreeCheat.
	/// </summary>
	private bool IsFree = false;
	/// <summary>
	/// True from shop entry until an exit sequence finishes; blocks re-entry and hides the HUD
	/// every frame.
	/// </summary>
	private bool IsShopping = false;
	/// <summary>
	/// Recomputed every tick from distance and wanted level; OnKeyDown only opens the shop while it
	/// is true.
	/// </summary>
	private bool CanShop = false;
	/// <summary>
	/// True only during a showcase visit; enables Q, E and Space in OnKeyDown and the banter timer
	/// in OnTick.
	/// </summary>
	private bool IsShowcasing = false;
	/// <summary>
	/// Ensures ShopVoice is created at most once for the life of the script.
	/// </summary>
	private bool IsShopVoiceCreated = false;
	/// <summary>
	/// Prevents the megaphone warning from repeating every tick; the warn timer clears it again
	/// after 5 seconds.
	/// </summary>
	private bool IsWarned = false;
	/// <summary>
	/// Set when the goodbye line starts; the exit blocks in OnTick wait on it until the
	/// shopkeeper's speech ends.
	/// </summary>
	private bool IsLeaving = false;
	/// <summary>
	/// True only during a pet-food visit; shows the pet's health as a subtitle each tick.
	/// </summary>
	private bool IsShoppingPet = false;

	/// <summary>
	/// Prices are whole dollars, shown as right labels each tick and deducted by Pay; each item's
	/// position in its menu is the switch index that picks its price.
	/// </summary>
	private UIMenuItem CatItem;
	private int CatPrice = 900;
	private UIMenuItem ChickenItem;
	private int ChickenPrice = 10000;
	private UIMenuItem HuskyItem;
	private int HuskyPrice = 1250;
	private UIMenuItem LabradorItem;
	private int LabradorPrice = 2000;
	private UIMenuItem PoodleItem;
	private int PoodlePrice = 1670;
	private UIMenuItem PugItem;
	private int PugPrice = 1080;
	private UIMenuItem RottweilerItem;
	private int RottweilerPrice = 1340;
	private UIMenuItem ShepherdItem;
	private int ShepherdPrice = 1550;
	private UIMenuItem WestHighlandWhiteTerrierItem;
	private int TerrierPrice = 1780;
	/// <summary>
	/// Food prices are charged in BuyPetEventHandler, where the three items restore 5, 10 and 20
	/// health.
	/// </summary>
	private UIMenuItem FoodItem1;
	private int FoodItem1Price = 1;
	private UIMenuItem FoodItem2;
	private int FoodItem2Price = 2;
	private UIMenuItem FoodItem3;
	private int FoodItem3Price = 4;
	/// <summary>
	/// Kept as a field because its text flips between "Wait Here" and "Follow Me" as the pet is
	/// frozen or released.
	/// </summary>
	private UIMenuItem FollowWait;

	/// <summary>
	/// The waiter holds an absolute Game.GameTime deadline in milliseconds; a greeting at 60000
	/// sets 75000, so the first banter plays on the first tick after 75000 and then every 15000
	/// after that.
	/// </summary>
	private bool shopKeeperBanterTimerStarted = false;
	private int shopKeeperBanterTimerInterval = 15000;
	private int shopKeeperBanterTimerWaiter = 0;

	/// <summary>
	/// Same scheme as the banter timer with a 5000 ms step; it controls how soon the megaphone
	/// warning may replay.
	/// </summary>
	private bool warnTimerStarted = false;
    private int warnTimerInterval = 5000;
    private int warnTimerWaiter = 0;

	/// <summary>
	/// HasPet decides which menu the context control opens and whether the interaction key works;
	/// IsPetFollowing mirrors the FollowWait toggle.
	/// </summary>
	private bool HasPet = false;
    private bool IsPetFollowing = true;
    
	public AnimalArk()
	{
		// Runs first so interKey holds a value before any KeyDown event can parse it.
		ParseSettings();

        // The same vector is the blip position and the reference point for every distance check in
        // OnTick.
        ShopLocation = new Vector3(562.424f, 2740.543f, 42.724f);
        ShopBlip = World.CreateBlip(ShopLocation);

        Tick += OnTick;
        KeyDown += OnKeyDown;
        
        //-------------------------------------------------------------------
        // Animal Ark Shop UI Pet
        //-------------------------------------------------------------------

        PetInteractionMenu = new UIMenu("", "PET INTERACTION MENU", new Point(0, -107));
    	// The banner is replaced with a zero-size transparent rectangle, and the menu is built
    	// with a -107 vertical offset.
    	PetInteractionMenu.SetBannerType(new UIResRectangle(new Point(0, 0), new Size(0, 0), Color.FromArgb(0, 0, 0, 0)));
    	
		MenuPool.Add(PetInteractionMenu);
		FollowWait = new UIMenuItem("Wait Here", "Commands the pet to follow or wait.");
		UIMenuItem AttackPed = new UIMenuItem("Attack Nearest Pedestrian", "Commands the pet to attack nearest pedestrian.");
		UIMenuItem Teleport = new UIMenuItem("Teleport", "Teleports your pet to current location.");
		UIMenuItem Health = new UIMenuItem("Check Health", "Look at pet's health.");
		UIMenuItem SetHome = new UIMenuItem("Set Home", "Sets the home of the pet at current location.");
		UIMenuItem GoHome = new UIMenuItem("Go Home", "Pet will go to home.");
		PetInteractionMenu.DisableInstructionalButtons(false);
		// Adding order sets the indices the handler switches on: FollowWait 0, AttackPed 1, Health
		// 2, Teleport 3; Health is added before Teleport, so index 2 is the health check.
		PetInteractionMenu.AddItem(FollowWait);
		PetInteractionMenu.AddItem(AttackPed);
		PetInteractionMenu.AddItem(Health);
		PetInteractionMenu.AddItem(Teleport);
		PetInteractionMenu.OnMenuClose += CloseEventHandler;
		PetInteractionMenu.OnItemSelect += PetInteractionMenuEventHandler;
		
        //-------------------------------------------------------------------
        // Animal Ark Store Menu
        //-------------------------------------------------------------------

        AnimalArkShopUIPet = new UIMenu("", "Animal Ark Pet Store", new Point(0, 0));
    	MenuPool.Add(AnimalArkShopUIPet);
        AnimalArkShopUIPet.SetMenuWidthOffset(11);
    	// Menu navigation sounds come from this sound set, the same one the purchase and error
    	// sounds use.
    	AnimalArkShopUIPet.AUDIO_LIBRARY = "HUD_LIQUOR_STORE_SOUNDSET";
    	// The banner image is loaded from a resource embedded in this assembly.
    	AnimalArkShopUIPet.SetBannerType(Sprite.WriteFileFromResources(Assembly.GetExecutingAssembly(), "AnimalArkShelter.shopui_title_animalark.png"));
    	
        FoodItem1 = new UIMenuItem("Bitch'n'Dog Food");
		FoodItem2 = new UIMenuItem("Pussy Clean Nips");
		FoodItem3 = new UIMenuItem("Fish and Shit Special");
		UIMenuItem donateItem = new UIMenuItem("Donate Pet");

		// Indices 0 to 2 are the food items and 3 is Donate, matching the cases in
		// BuyPetEventHandler.
		AnimalArkShopUIPet.AddItem(FoodItem1);
		AnimalArkShopUIPet.AddItem(FoodItem2);
		AnimalArkShopUIPet.AddItem(FoodItem3);
		AnimalArkShopUIPet.AddItem(donateItem);
		
		AnimalArkShopUIPet.DisableInstructionalButtons(false);
        AnimalArkShopUIPet.OnMenuClose += CloseEventHandler;
        AnimalArkShopUIPet.OnItemSelect += BuyPetEventHandler;
		// Resets food descriptions when the highlight moves, replacing "Item purchased." and
		// similar messages.
		AnimalArkShopUIPet.OnIndexChange += PetStoreEventHandler;

        //-------------------------------------------------------------------
        // Animal Ark Showcase Menu
        //-------------------------------------------------------------------

		AnimalArkShopUI = new UIMenu("", "Animal Ark Shelter", new Point(0, 0));
		MenuPool.Add(AnimalArkShopUI);
        AnimalArkShopUI.SetMenuWidthOffset(11);
    	AnimalArkShopUI.AUDIO_LIBRARY = "HUD_LIQUOR_STORE_SOUNDSET";
		AnimalArkShopUI.SetBannerType(Sprite.WriteFileFromResources(Assembly.GetExecutingAssembly(), "AnimalArkShelter.shopui_title_animalark.png"));
		
		CatItem = new UIMenuItem("Cat");
		ChickenItem = new UIMenuItem("Chicken");
		HuskyItem = new UIMenuItem("Husky");
		LabradorItem = new UIMenuItem("Labrador Retriever");
		PoodleItem = new UIMenuItem("Poodle");
		PugItem = new UIMenuItem("Pug");
		RottweilerItem = new UIMenuItem("Rottweiler");
		ShepherdItem = new UIMenuItem("Austrailian Shepherd");
		WestHighlandWhiteTerrierItem = new UIMenuItem("West Highland White Terrier");
        
        AnimalArkShopUI.DisableInstructionalButtons(false);
		// This order gives indices 0 to 8, which BuyEventHandler maps to prices and
		// ShowcaseAnimalEventHandler maps to model names; reordering here means changing both
		// switches.
		AnimalArkShopUI.AddItem(CatItem);
		AnimalArkShopUI.AddItem(ChickenItem);
		AnimalArkShopUI.AddItem(HuskyItem);
		AnimalArkShopUI.AddItem(LabradorItem);
		AnimalArkShopUI.AddItem(PoodleItem);
		AnimalArkShopUI.AddItem(PugItem);
		AnimalArkShopUI.AddItem(RottweilerItem);
		AnimalArkShopUI.AddItem(ShepherdItem);
		AnimalArkShopUI.AddItem(WestHighlandWhiteTerrierItem);
		
		// Each button is bound to a single item, so it appears only while that item is
		// highlighted; the E buttons carry empty labels.
		InstructionalButton ChickenBuyBtn = new InstructionalButton("E", "");
        InstructionalButton ChickenRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton HuskyBuyBtn = new InstructionalButton("E", "");
        InstructionalButton HuskyRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton LabradorBuyBtn = new InstructionalButton("E", "");
        InstructionalButton LabradorRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton PugBuyBtn = new InstructionalButton("E", "");
        InstructionalButton PugRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton RottweilerBuyBtn = new InstructionalButton("E", "");
        InstructionalButton RottweilerRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton PoodleBuyBtn = new InstructionalButton("E", "");
        InstructionalButton PoodleRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton CatBuyBtn = new InstructionalButton("E", "");
        InstructionalButton CatRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton ShepherdBuyBtn = new InstructionalButton("E", "");
        InstructionalButton ShepherdRotateBtn = new InstructionalButton("Q", "Rotate");
        InstructionalButton WestHighlandWhiteTerrierBuyBtn = new InstructionalButton("E", "");
        InstructionalButton WestHighlandWhiteTerrierRotateBtn = new InstructionalButton("Q", "Rotate");

        // Labelled with the Jump control, while OnKeyDown reacts to the Space key directly;
        // Chicken and Poodle get no such button.
        InstructionalButton HuskyAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton LabradorAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton PugAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton RottweilerAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton CatAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton ShepherdAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        InstructionalButton WestHighlandWhiteTerrierAppearanceBtn = new InstructionalButton(GTA.Control.Jump, "Appearance");
        
        ChickenBuyBtn.BindToItem(ChickenItem);
        ChickenRotateBtn.BindToItem(ChickenItem);
        HuskyBuyBtn.BindToItem(HuskyItem);
        HuskyRotateBtn.BindToItem(HuskyItem);
        LabradorBuyBtn.BindToItem(LabradorItem);
        LabradorRotateBtn.BindToItem(LabradorItem);
        PugBuyBtn.BindToItem(PugItem);
        PugRotateBtn.BindToItem(PugItem);
        RottweilerBuyBtn.BindToItem(RottweilerItem);
        RottweilerRotateBtn.BindToItem(RottweilerItem);
        PoodleBuyBtn.BindToItem(PoodleItem);
        PoodleRotateBtn.BindToItem(PoodleItem);
        CatBuyBtn.BindToItem(CatItem);
        CatRotateBtn.BindToItem(CatItem);
        ShepherdBuyBtn.BindToItem(ShepherdItem);
        ShepherdRotateBtn.BindToItem(ShepherdItem);
        WestHighlandWhiteTerrierBuyBtn.BindToItem(WestHighlandWhiteTerrierItem);
        WestHighlandWhiteTerrierRotateBtn.BindToItem(WestHighlandWhiteTerrierItem);
        
        HuskyAppearanceBtn.BindToItem(HuskyItem);
        LabradorAppearanceBtn.BindToItem(LabradorItem);
        PugAppearanceBtn.BindToItem(PugItem);
        RottweilerAppearanceBtn.BindToItem(RottweilerItem);
        CatAppearanceBtn.BindToItem(CatItem);
        ShepherdAppearanceBtn.BindToItem(ShepherdItem);
        WestHighlandWhiteTerrierAppearanceBtn.BindToItem(WestHighlandWhiteTerrierItem);
		
		AnimalArkShopUI.AddInstructionalButton(HuskyAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(ChickenBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(ChickenRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(LabradorAppearanceBtn);
        AnimalArkShopUI.AddInstructionalButton(HuskyBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(HuskyRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(PugAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(LabradorBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(LabradorRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(RottweilerAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(PugBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(PugRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(RottweilerBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(RottweilerRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(PoodleBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(PoodleRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(CatAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(CatBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(CatRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(ShepherdAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(ShepherdBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(ShepherdRotateBtn);
		AnimalArkShopUI.AddInstructionalButton(WestHighlandWhiteTerrierAppearanceBtn);
		AnimalArkShopUI.AddInstructionalButton(WestHighlandWhiteTerrierBuyBtn);
		AnimalArkShopUI.AddInstructionalButton(WestHighlandWhiteTerrierRotateBtn);
        AnimalArkShopUI.OnIndexChange += ShowcaseAnimalEventHandler;
		AnimalArkShopUI.OnMenuClose += CloseEventHandler;
		AnimalArkShopUI.OnItemSelect += BuyEventHandler;
		// Resets the highlight to the first item so the shop opens on index 0.
		AnimalArkShopUI.RefreshIndex();
		
		// A one-millisecond interval makes OnTick run about every frame, which the THIS_FRAME
		// help-text and HUD-hiding calls need in order to stay in effect.
		Interval = 1;
	}

	/// <summary>
	/// Shared by all three menus, so closing any of them resets the highlight of every menu to its
	/// first item.
	/// </summary>
	public void CloseEventHandler(UIMenu sender)
	{
		AnimalArkShopUI.RefreshIndex();
		PetInteractionMenu.RefreshIndex();
		AnimalArkShopUIPet.RefreshIndex();
	}

	/// <summary>
	/// Only the highlighted food item has its flavour text restored; Donate at index 3 is left
	/// alone.
	/// </summary>
	public void PetStoreEventHandler(UIMenu sender, int newIndex)
	{
		// OnIndexChange can fire while the menu is hidden, so the handler acts only while the
		// store menu is on screen.
		if (AnimalArkShopUIPet.Visible)
		{
			switch (newIndex)
			{
				case 0:
					FoodItem1.Description = "Make that bitch SHUT UP.";
					break;
				case 1:
					FoodItem2.Description = "Purrr.";
					break;
				case 2:
					FoodItem3.Description = "Stinky and fresh!";
					break;
			}
		}
	}

	/// <summary>
	/// Relies on Pet being set, which holds because the interaction key only opens this menu while
	/// HasPet is true.
	/// </summary>
	public void PetInteractionMenuEventHandler(UIMenu sender, UIMenuItem item, int index)
	{
		switch (index)
		{
			case 0:
				if (IsPetFollowing)
				{
					// Waiting is done by freezing the pet in place rather than removing it from
					// the player's group, so unfreezing resumes following.
					Pet.FreezePosition = true;
					IsPetFollowing = false;
					FollowWait.Text = "Follow Me";
				}
				else if (!IsPetFollowing)
				{
					Pet.FreezePosition = false;
					IsPetFollowing = true;
					FollowWait.Text = "Wait Here";
				}
		    	break;
			case 1:
				// This searches within 10 units of the player, leaving out the player and the pet.
				// Finding no ped shows a notice instead of giving a task.
				Ped target = World.GetClosest<Ped>(Game.Player.Character.Position, World.GetNearbyPeds(Game.Player.Character, 10f).Where(ped => ped != Pet).ToArray());
				if (target != null)
				{
					// AlwaysKeepTask keeps the fight task from being dropped; it is not cleared
					// here, so Teleport's ClearAllImmediately is what cancels it.
					Pet.Task.FightAgainst(target);
			        Pet.AlwaysKeepTask = true;
				}
				else 
				{
					UI.Notify("No nearby pedestrian found!");
				}
				break;
			case 2:
				// Shows the raw health value; purchase sets both health and maximum to 200.
				UI.Notify("Health: " + Pet.Health);
				break;
			case 3:
				// Tasks are cleared first, then the pet is placed at the player's exact position.
				Pet.Task.ClearAllImmediately();
				Pet.Position = Game.Player.Character.Position;
				break;			
		}
	}

	/// <summary>
	/// For each food item the paid branch checks, in order, affordable and below 200, affordable
	/// and full, then unaffordable; with IsFree only the health checks apply. Example: health 190
	/// with FoodItem3 adds 20, AddPetHealth caps it at 200, and $4 is deducted.
	/// </summary>
	public void BuyPetEventHandler(UIMenu sender, UIMenuItem item, int index)
	{
		switch (index)
		{
			case 0:
				if (!IsFree)
				{
					if (Game.Player.Money >= FoodItem1Price && Pet.Health < 200)
					{
						FoodItem1.Description = "Item purchased.";
						AddPetHealth(5);
						// Payment follows the health change, and both happen only inside the
						// branch that confirmed Money >= price.
						Pay(FoodItem1Price);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Game.Player.Money >= FoodItem1Price && Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem1.Description = "Pet Health is already full.";
					}
					else if (Game.Player.Money < FoodItem1Price)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						FoodItem1.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					if (Pet.Health < 200)
					{
						FoodItem1.Description = "Item purchased.";
						AddPetHealth(5);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem1.Description = "Pet Health is already full.";
					}
				}
				break;
			case 1:
				if (!IsFree)
				{
					if (Game.Player.Money >= FoodItem2Price && Pet.Health < 200)
					{
						FoodItem2.Description = "Item purchased.";
						AddPetHealth(10);
						Pay(FoodItem2Price);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Game.Player.Money >= FoodItem2Price && Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem2.Description = "Pet Health is already full.";
					}
					else if (Game.Player.Money < FoodItem2Price)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						FoodItem2.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					if (Pet.Health < 200)
					{
						FoodItem2.Description = "Item purchased.";
						AddPetHealth(10);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem2.Description = "Pet Health is already full.";
					}
				}
				break;
			case 2:
				if (!IsFree)
				{
					if (Game.Player.Money >= FoodItem3Price && Pet.Health < 200)
					{
						FoodItem3.Description = "Item purchased.";
						AddPetHealth(20);
						Pay(FoodItem3Price);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Game.Player.Money >= FoodItem3Price && Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem3.Description = "Pet Health is already full.";
					}
					else if (Game.Player.Money < FoodItem3Price)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						FoodItem3.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					if (Pet.Health < 200)
					{
						FoodItem3.Description = "Item purchased.";
						AddPetHealth(20);
						Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"SHOP_SELL");
					}
					else if (Pet.Health == 200)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						FoodItem3.Description = "Pet Health is already full.";
					}
				}
				break;
			case 3:
				// Only raises the flag; OnTick hides the menu and runs the donation teardown once
				// the thanks line finishes.
				IsDonate = true;
				PlayDialogue(Shopkeeper,"GENERIC_THANKS");
				break;
		}
	}

	/// <summary>
	/// Each case checks the price for its index, pays and raises IsBought; the animal handed over
	/// is whatever ShowcaseAnimal is at that moment, which matches the index because highlighting
	/// swaps the model. Example: Money 1500 on Husky pays 1250, leaves 250, and sets IsBought.
	/// </summary>
	public void BuyEventHandler(UIMenu sender, UIMenuItem item, int index)
	{
		switch (index)
		{
			case 0:
				if (!IsFree)
				{
					if (Game.Player.Money >= CatPrice)
					{
						Pay(CatPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < CatPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						// The refusal text stays until the highlight moves, when
						// ShowcaseAnimalEventHandler rewrites the description.
						CatItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 1:
				if (!IsFree)
				{
					if (Game.Player.Money >= ChickenPrice)
					{
						Pay(ChickenPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < ChickenPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						ChickenItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 2:
				if (!IsFree)
				{
					if (Game.Player.Money >= HuskyPrice)
					{
						Pay(HuskyPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < HuskyPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						HuskyItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 3:
				if (!IsFree)
				{
					if (Game.Player.Money >= LabradorPrice)
					{
						Pay(LabradorPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < LabradorPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						LabradorItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 4:
				if (!IsFree)
				{
					if (Game.Player.Money >= PoodlePrice)
					{
						Pay(PoodlePrice);
						IsBought = true;
					}
					else if (Game.Player.Money < PoodlePrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						PoodleItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 5:
				if (!IsFree)
				{
					if (Game.Player.Money >= PugPrice)
					{
						Pay(PugPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < PugPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						PugItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 6:
				if (!IsFree)
				{
					if (Game.Player.Money >= RottweilerPrice)
					{
						Pay(RottweilerPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < RottweilerPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						RottweilerItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 7:
				if (!IsFree)
				{
					if (Game.Player.Money >= ShepherdPrice)
					{
						Pay(ShepherdPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < ShepherdPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						ShepherdItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
			case 8:
				if (!IsFree)
				{
					if (Game.Player.Money >= TerrierPrice)
					{
						Pay(TerrierPrice);
						IsBought = true;
					}
					else if (Game.Player.Money < TerrierPrice)
					{
						Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
						PlayDialogue(Shopkeeper,"GENERIC_INSULT_MED");
						WestHighlandWhiteTerrierItem.Description = "Sorry - you cannot afford this item.";
					}
				}
				else if (IsFree)
				{
					IsBought = true;
				}
				break;
		}
	}

	/// <summary>
	/// Swaps the showcased model and description for the highlighted index; if the current showcase
	/// ped is missing, neither the model nor the description changes.
	/// </summary>
	public void ShowcaseAnimalEventHandler(UIMenu sender, int newIndex)
	{
		// Acts only while the showcase menu is visible, since RefreshIndex calls can move the
		// index while it is closed.
		if (AnimalArkShopUI.Visible)
		{
			switch (newIndex)
			{
				case 0:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_cat_01");
						CatItem.Description = "The domestic cat is a small, usually furry, domesticated, and carnivorous mammal. They are often called housecats when kept as an indoor pet or simply cats when there is no need to distinguish them from other felids and felines.";
					}
					break;
				case 1:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_hen");
						ChickenItem.Description = "The chicken is a domesticated fowl, a subspecies of the red junglefowl. As one of the most common and widespread domestic animals, with a population of more than 24 billion in 2003, there are more chickens in the world than any other species of bird. Humans keep chickens primarily as a source of food, consuming both their meat and their eggs.";
					}
					break;
				case 2:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_husky");
						HuskyItem.Description = "The Siberian Husky is a medium size, dense-coat working dog breed that originated in north-eastern Siberia. The breed belongs to the Spitz genetic family.";
					}
					break;
				case 3:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_retriever");
						LabradorItem.Description = "The Labrador Retriever, also known as simply Labrador or Lab, is one of several kinds of retrievers, a type of gun dog.";
					}
					break;
				case 4:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_poodle");
						PoodleItem.Description = "The poodle is a group of formal dog breeds, the Standard Poodle, Miniature Poodle and Toy Poodle, with many coat colors. Originally bred in Germany as a type of water dog, the breed was standardized in France.";
					}
					break;
				case 5:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_pug");
						PugItem.Description = "The Pug is a breed of dog with a wrinkly, short-muzzled face and curled tail. The breed has a fine, glossy coat that comes in a variety of colours, most often fawn or black, and a compact square body with well-developed muscles.";
					}
					break;
				case 6:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_rottweiler");
						RottweilerItem.Description = "The Rottweiler is a medium/large size breed of domestic dog. The dogs were known as Rottweil butchers dogs because they were used to herd livestock and pull carts laden with butchered meat and other products to market.";
					}
					break;
				case 7:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_shepherd");
						ShepherdItem.Description = "The Australian Shepherd, is a medium size breed of dog that was developed on ranches in the western United States.";
					}
					break;
				case 8:
					if (ShowcaseAnimal != null && ShowcaseAnimal.Exists())
					{
						ShowCaseAnimalModel("a_c_westy");
						WestHighlandWhiteTerrierItem.Description = "The West Highland White Terrier, commonly known as the Westie or Westy, is a Scottish breed of dog with a distinctive white coat.";
					}
					break;
		    }
		}
    }

    private void ParseSettings()
	{
		// Path is relative to the game's working directory; a missing file or key yields the
		// default "O".
		Config = ScriptSettings.Load(@".\scripts\AnimalArkShelter.ini");
		interKey = Config.GetValue("Controls", "PetInteractionMenu", "O");
	}

	/// <summary>
	/// Deletes the previous ped before spawning the new model; the models were requested on the
	/// first tick by OnTick.
	/// </summary>
	void ShowCaseAnimalModel(string Model)
	{
		ShowcaseAnimal.Delete();
		Vector3 spawnAnimalLocation = new Vector3(551.305f, 2806.275f, 42.239f);
        // Z comes from the ground height at the fixed spot, unlike the first showcase ped in
        // OnKeyDown, which uses the raw Z.
        float groundHeight = World.GetGroundHeight(spawnAnimalLocation);
        Vector3 groundPosition = new Vector3(spawnAnimalLocation.X, spawnAnimalLocation.Y, groundHeight);
		ShowcaseAnimal = World.CreatePed(Model, groundPosition);
		ShowcaseAnimal.Heading = 336.882f;
		// Camera and shopkeeper are re-aimed because the new ped is a different entity from the
		// one they tracked.
		ShopCamera.PointAt(ShowcaseAnimal);
		Shopkeeper.Task.LookAt(ShowcaseAnimal);
		Shopkeeper.AlwaysKeepTask = true;
		// Keeps the banter timer and the Q, E and Space controls active for the new ped.
		IsShowcasing = true;
	}
	
	/// <summary>
	/// The audio flag is switched on only for the speech call and back off right after; the force
	/// parameter is passed with every line.
	/// </summary>
	public void PlayDialogue(Ped ped, string dialogue)
    {
    	Function.Call(Hash.SET_AUDIO_FLAG, "IsDirectorModeActive", 1);
     	Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_NATIVE, ped, dialogue, "SPEECH_PARAMS_FORCE");
        Function.Call(Hash.SET_AUDIO_FLAG, "IsDirectorModeActive", 0);
    }
    
    /// <summary>
    /// Same pattern with an explicit voice and a megaphone parameter; the callers only reach it
    /// once IsShopVoiceCreated is true, so ShopVoice exists.
    /// </summary>
    public void ShopkeepVoiceMegaphone(string dialogue)
    {
    	Function.Call(Hash.SET_AUDIO_FLAG, "IsDirectorModeActive", 1);
     	Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_WITH_VOICE_NATIVE, ShopVoice, dialogue, "mp_m_shopkeep_01_pakistani_mini_01", "SPEECH_PARAMS_FORCE_MEGAPHONE", 0);
        Function.Call(Hash.SET_AUDIO_FLAG, "IsDirectorModeActive", 0);
    }

	private void OnTick(object sender, EventArgs e)
	{
		// Polled first each tick, so a cheat toggle changes the labels set later in this same
		// tick.
		Animals4FreeCheat();
		
		float dist = World.GetDistance(Game.Player.Character.Position, ShopLocation);

		// Blip sprite, range and name are reapplied every tick.
		ShopBlip.Sprite = (BlipSprite)273;
        ShopBlip.IsShortRange = true;
        Function.Call(Hash.SET_BLIP_NAME_FROM_TEXT_FILE, ShopBlip, "BSS_BSTR_51");

        World.DrawMarker(MarkerType.UpsideDownCone, ShopLocation, Vector3.Zero, Vector3.Zero, new Vector3(0.5f, 0.5f, 0.5f), Color.Yellow);

		// Draws the menus and handles their input; item handlers fire from inside this call, so
		// flags such as IsBought are seen by the blocks below in the same tick.
		MenuPool.ProcessMenus();

		// Banter plays only in showcase visits, because the pet visit never sets IsShowcasing.
		if (IsShowcasing && shopKeeperBanterTimerStarted && Game.GameTime > shopKeeperBanterTimerWaiter)
		{
			PlayDialogue(Shopkeeper,"SHOP_BANTER");
			shopKeeperBanterTimerWaiter = Game.GameTime + shopKeeperBanterTimerInterval;
			ShopkeeperBanterTimeout();		
		}

		if (IsShoppingPet)
		{
			UI.ShowSubtitle("Pet Health: " + Pet.Health);
		}

		// Clears IsWarned five seconds after a warning if the player is still wanted, so the check
		// further down can replay it. Example: a warning at 10000 sets 15000, and after that the
		// next tick at the entrance warns again.
		if (IsWarned && Game.Player.WantedLevel >= 1 && warnTimerStarted && Game.GameTime > warnTimerWaiter)
        {
			IsWarned = false;
			warnTimerWaiter = Game.GameTime + warnTimerInterval;
			WarnTimeout();
        }
        
		// Labels are rewritten every tick, so toggling IsFree takes effect in the open menu at
		// once.
		if (!IsFree)
		{
			CatItem.SetRightLabel("$" + CatPrice.ToString());
			ChickenItem.SetRightLabel("$" + ChickenPrice.ToString());
			HuskyItem.SetRightLabel("$" + HuskyPrice.ToString());
			LabradorItem.SetRightLabel("$" + LabradorPrice.ToString());
			PoodleItem.SetRightLabel("$" + PoodlePrice.ToString());
			PugItem.SetRightLabel("$" + PugPrice.ToString());
			RottweilerItem.SetRightLabel("$" + RottweilerPrice.ToString());
			ShepherdItem.SetRightLabel("$" + ShepherdPrice.ToString());
			WestHighlandWhiteTerrierItem.SetRightLabel("$" + TerrierPrice.ToString());
			FoodItem1.SetRightLabel("$" + FoodItem1Price.ToString());
		    FoodItem2.SetRightLabel("$" + FoodItem2Price.ToString());
			FoodItem3.SetRightLabel("$" + FoodItem3Price.ToString());
		}
		if (IsFree)
		{
			CatItem.SetRightLabel("FREE");
			ChickenItem.SetRightLabel("FREE");
			HuskyItem.SetRightLabel("FREE");
			LabradorItem.SetRightLabel("FREE");
			PoodleItem.SetRightLabel("FREE");
			PugItem.SetRightLabel("FREE");
			RottweilerItem.SetRightLabel("FREE");
			ShepherdItem.SetRightLabel("FREE");
			WestHighlandWhiteTerrierItem.SetRightLabel("FREE");
			FoodItem1.SetRightLabel("FREE");
		    FoodItem2.SetRightLabel("FREE");
			FoodItem3.SetRightLabel("FREE");
		}

		// ShopVoice is frozen, invisible and placed in the player's relationship group; it is
		// created only once and never recreated.
		if (dist <= 100f && !IsShopVoiceCreated)
        {
            ShopVoice = World.CreatePed(new Model(-598109171), new Vector3(565f, 2743f, 42f), 5.903f);
            ShopVoice.FreezePosition = true;
            ShopVoice.IsVisible = false;
            ShopVoice.RelationshipGroup = Game.Player.Character.RelationshipGroup;
            
            IsShopVoiceCreated = true;
        }
		
		// Entrance radius is 1 unit; this path alone sets CanShop to true, and only while the
		// player is not wanted.
		if (dist <= 1f && IsShopping == false && Game.Player.WantedLevel == 0)
        {
    		Function.Call(Hash.DISPLAY_HELP_TEXT_THIS_FRAME, "SHR_MENU", 0);
    		CanShop = true;
        }

		if (dist <= 1f && IsShopping == false && Game.Player.WantedLevel >= 1)
		{
			Function.Call(Hash.DISPLAY_HELP_TEXT_THIS_FRAME, "LOSE_WANTED", 0);
			CanShop = false;
		}

		// Fires once per IsWarned cycle, and only after ShopVoice exists, since the megaphone line
		// uses that ped.
		if (!IsWarned && dist <= 1f && IsShopping == false && Game.Player.WantedLevel >= 1 && IsShopVoiceCreated == true)
        {
		    ShopkeepVoiceMegaphone("SHOP_NO_COPS");
			IsWarned = true;
			WarnTimeout();
		}

		// Stepping away clears CanShop, so the context control does nothing outside the entrance.
		if (dist > 1f)
		{
			CanShop = false;
		}
		
		// The HUD and radar must be hidden again on every frame while shopping.
		if (IsShopping)
        {
        	Function.Call(Hash.HIDE_HUD_AND_RADAR_THIS_FRAME);
        }
		
		if (MenuPool.IsAnyMenuOpen())
		{
			Function.Call(Hash.HIDE_HELP_TEXT_THIS_FRAME);
		}

		// While every menu is closed, each tick resets all highlights to the first item.
		if (MenuPool.IsAnyMenuOpen() == false)
		{
			AnimalArkShopUI.RefreshIndex();
			PetInteractionMenu.RefreshIndex();
			AnimalArkShopUIPet.RefreshIndex();
		}
		
        // && binds tighter than ||, so this reads (no menu open, shopping, not leaving, not
        // bought) or IsDonate; closing the menu without buying starts the goodbye, and a donation
        // starts it whatever the other flags are.
        if (!MenuPool.IsAnyMenuOpen() && IsShopping && !IsLeaving && !IsBought || IsDonate)
        {
			PlayDialogue(Shopkeeper,"SHOP_GOODBYE");
			IsLeaving = true;
        }

        if (HasPet)
        {
            // On death the blip is removed and the ped released to the game; HasPet becomes false
            // while the Pet field keeps the dead handle.
            if (Pet.IsDead)
            {
            	Pet.CurrentBlip.Remove();
        		Pet.MarkAsNoLongerNeeded();
                PlayDialogue(Game.Player.Character,"GENERIC_CURSE_HIGH");
                UI.Notify("Your pet has died.");
                HasPet = false;
            }
        }
        
        // Runs each tick until the shopkeeper's speech stops, then fades out, drops the camera,
        // deletes the shopkeeper and the pet, and restores the player at the exit spot; clearing
        // HasPet returns the next visit to the showcase.
        if (IsDonate)
        {
        	AnimalArkShopUIPet.Visible = false;
        	Shopkeeper.Weapons.Give(WeaponHash.Unarmed, 0, true, false);
            if (Function.Call<int>(Hash.IS_ANY_SPEECH_PLAYING, Shopkeeper) == 0)
			{
		        Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
				Game.FadeScreenOut(500);
				// Script.Wait pauses only this script, so the fade completes before the world
				// changes underneath it.
				Script.Wait(1000);
				World.DestroyAllCameras();
		        World.RenderingCamera = null;
		        Shopkeeper.Delete();
                Pet.Delete();
		        Game.Player.Character.Position = new Vector3(562.985f, 2736.531f, 42.06f);
				Game.Player.Character.Heading = 162.37f;
				Game.Player.Character.FreezePosition = false;
				Game.Player.Character.IsInvincible = false;
				Script.Wait(500);
		        Game.FadeScreenIn(500);
				PlayDialogue(Game.Player.Character,"GENERIC_BYE");
				IsShopping = false;
				IsShowcasing = false;
				IsWarned = false;
		        IsLeaving = false;
		        IsShoppingPet = false;
		        IsDonate = false;
		        HasPet = false;
			}
        }

		// Teardown for a showcase visit that ends without a purchase; it deletes the showcase ped
		// and the shopkeeper once speech ends.
		if (IsLeaving && !HasPet)
        {
			if (Function.Call<int>(Hash.IS_ANY_SPEECH_PLAYING, Shopkeeper) == 0)
			{
		        Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
				Game.FadeScreenOut(500);
				Script.Wait(1000);
				World.DestroyAllCameras();
		        World.RenderingCamera = null;
				ShowcaseAnimal.Delete();
		        Shopkeeper.Delete();
		        Game.Player.Character.Position = new Vector3(562.985f, 2736.531f, 42.06f);
				Game.Player.Character.Heading = 162.37f;
				Game.Player.Character.FreezePosition = false;
				Game.Player.Character.IsInvincible = false;
				Script.Wait(500);
		        Game.FadeScreenIn(500);
				PlayDialogue(Game.Player.Character,"GENERIC_BYE");
				IsShopping = false;
				IsShowcasing = false;
				IsWarned = false;
		        IsLeaving = false;
			}
        }
		
		// Teardown for a pet visit: the pet is moved to the player and put back in the player's
		// group, undoing the REMOVE_PED_FROM_GROUP done on entry, before the player is moved to
		// the exit spot.
		if (IsLeaving && HasPet)
        {
			if (Function.Call<int>(Hash.IS_ANY_SPEECH_PLAYING, Shopkeeper) == 0)
			{
		        Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
				Game.FadeScreenOut(500);
				Script.Wait(1000);
				World.DestroyAllCameras();
		        World.RenderingCamera = null;
		        Shopkeeper.Delete();
                Pet.Position = Game.Player.Character.Position;
                int pGroup = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player);
			    Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, Pet, pGroup);
				Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, Pet, true);
		        Game.Player.Character.Position = new Vector3(562.985f, 2736.531f, 42.06f);
				Game.Player.Character.Heading = 162.37f;
				Game.Player.Character.FreezePosition = false;
				Game.Player.Character.IsInvincible = false;
				Script.Wait(500);
		        Game.FadeScreenIn(500);
				PlayDialogue(Game.Player.Character,"GENERIC_BYE");
				IsShopping = false;
				IsShowcasing = false;
				IsWarned = false;
		        IsLeaving = false;
		        IsShoppingPet = false;
			}
        }
		
		if (IsLeaving && HasPet)
        {
			if (Function.Call<int>(Hash.IS_ANY_SPEECH_PLAYING, Shopkeeper) == 0)
			{
		        Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
				Game.FadeScreenOut(500);
				Script.Wait(1000);
				World.DestroyAllCameras();
		        World.RenderingCamera = null;
				ShowcaseAnimal.Delete();
		        Pet.Position = Game.Player.Character.Position;
                int pGroup = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player);
			    Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, Pet, pGroup);
				Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, Pet, true);
		        Game.Player.Character.Position = new Vector3(562.985f, 2736.531f, 42.06f);
				Game.Player.Character.Heading = 162.37f;
				Game.Player.Character.FreezePosition = false;
				Game.Player.Character.IsInvincible = false;
				Script.Wait(500);
		        Game.FadeScreenIn(500);
				PlayDialogue(Game.Player.Character,"GENERIC_BYE");
				IsShopping = false;
				IsShowcasing = false;
				IsWarned = false;
		        IsLeaving = false;
		        IsShoppingPet = false;
			}
        }
        
        // Purchase handover: the showcase ped walks off for two seconds, the screen fades, and the
        // ped is cloned into Pet, which keeps its model and any Space-chosen variations. The clone
        // gets 200 health, the player's group and relationship, a fight task against hated targets
        // within 50000 units, and a small friendly blip. The originals are then deleted and the
        // player restored; Script.Wait blocks this script for about four seconds in total.
        if (IsBought == true)
        {
    		Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
			Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
			PlayDialogue(Shopkeeper,"SHOP_SELL");
			AnimalArkShopUI.Visible = false;
			// Clearing IsShowcasing stops banter and the rotate keys while the handover runs.
			IsShowcasing = false;
			ShowcaseAnimal.Task.GoTo(new Vector3(549.537f, 2809.298f, 42.043f));
			Script.Wait(2000);
			Game.FadeScreenOut(500);
			Script.Wait(1000);
			World.DestroyAllCameras();
	        World.RenderingCamera = null;
        	Pet = Function.Call<Ped>(Hash.CLONE_PED, ShowcaseAnimal, 0, 0);
            Pet.Position = Game.Player.Character.Position;
            Pet.MaxHealth = 200;
            Pet.Health = 200;
            Pet.RelationshipGroup = Game.Player.Character.RelationshipGroup;
            int pGroup = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player);
		    Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, Pet, pGroup);
			Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, Pet, true);
			Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, Pet, 46, true);
			Pet.Task.FightAgainstHatedTargets(50000f);
	        Pet.AlwaysKeepTask = true;
	        Pet.AddBlip();
	        Pet.CurrentBlip.SetAsFriendly();
	        Pet.CurrentBlip.Scale = 0.7f;
	        ShowcaseAnimal.Delete();
	        Shopkeeper.Delete();
			Game.Player.Character.Position = new Vector3(562.985f, 2736.531f, 42.06f);
			Game.Player.Character.Heading = 162.37f;
			Game.Player.Character.FreezePosition = false;
			Game.Player.Character.IsInvincible = false;
			Script.Wait(1000);
	        Game.FadeScreenIn(500);
			PlayDialogue(Game.Player.Character,"GENERIC_THANKS");
			UI.Notify("You now have access to the Pet Interaction Menu.");
			// IsShopping goes false here without IsLeaving ever being set, so the goodbye block
			// and leave blocks do not run after a purchase.
			IsShopping = false;
			HasPet = true;
			IsWarned = false;
			IsBought = false;
        }
		
		if (IsLoaded == false)
		{
			// REQUEST_MODEL only starts streaming; the models then load in the background before
			// the showcase spawns them, and the crouch clipsets are those applied to the
			// shopkeeper on entry.
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_hen"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_husky"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_retriever"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_pug"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_rottweiler"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_shepherd"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_poodle"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_cat_01"));
			Function.Call(Hash.REQUEST_MODEL, Function.Call<int>(Hash.GET_HASH_KEY, "a_c_westy"));
		    Function.Call(Hash.REQUEST_ANIM_SET, "move_ped_crouched");
	        Function.Call(Hash.REQUEST_ANIM_SET, "move_ped_crouched_strafing");
		    IsLoaded = true;
		}
	}

	/// <summary>
	/// KeyDown fires for any keyboard key, and each branch also checks the Context control state,
	/// so entry needs that control pressed during a key event.
	/// </summary>
	private void OnKeyDown(object sender, KeyEventArgs e)
    {
		// Pet-visit entry; it and the next branch are split by HasPet, and IsShopping set here
		// also blocks the second.
		if (Game.IsControlJustPressed(0, GTA.Control.Context) && CanShop && IsShopping == false && !MenuPool.IsAnyMenuOpen() && HasPet)
		{
			FoodItem1.Description = "Make that bitch SHUT UP.";
		    // Pet leaves the player's group so it stays at the showcase spot; the leave sequence
		    // adds it back.
		    Function.Call(Hash.REMOVE_PED_FROM_GROUP, Pet);
			Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
			Game.FadeScreenOut(500);
			Script.Wait(1000);
			// Camera sits at a fixed point pitched down 30 degrees with a 60-degree field of view.
			Vector3 v = new Vector3();
			Vector3 rot = new Vector3();
			rot.X = -30f;
			v.X = 552.1f;
	        v.Y = 2808.237f;
	        v.Z = 42.106f;
	        ShopCamera = World.CreateCamera(v, rot, 60f);
			World.RenderingCamera = ShopCamera;
            Shopkeeper = World.CreatePed(416176080, new Vector3(552.061f, 2805.018f, 42.252f), 340.657f);
            // For each of 12 component slots, up to 100 random (drawable, texture) pairs from 0 to
            // 9 are tried, and the first valid pair is applied. Example: slot 3 rejects (7,2),
            // accepts (1,0) and stops; a slot with no valid pair in 100 tries keeps its default.
            Random rnd = new Random();
	        for (int i = 0; i < 12; i++)
	        {
	            for (int k = 0; k < 100; k++)
	            {
	                int drawable = rnd.Next(10);
	                int texture = rnd.Next(10);
	                
	                if (Function.Call<bool>(Hash.IS_PED_COMPONENT_VARIATION_VALID, Shopkeeper, i, drawable, texture))
	                {
	                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Shopkeeper, i, drawable, texture, 0);
	                    break;
	                }
	            }
	        }
            Shopkeeper.RelationshipGroup = Game.Player.Character.RelationshipGroup;
            
            // The pet takes the showcase spot and heading so the camera and shopkeeper can frame
            // it.
            Pet.Position = new Vector3(551.305f, 2806.275f, 42.239f);
			Pet.Heading = 336.882f;
			// Removes only the single closest vehicle within 50 units of the shopkeeper.
			Vehicle vehicle = World.GetClosestVehicle(Shopkeeper.Position, 50f);
			if (vehicle != null)
			{
				vehicle.Delete();
			}
            ShopCamera.PointAt(Pet);
			Shopkeeper.Task.LookAt(Pet);
            Shopkeeper.AlwaysKeepTask = true;
            Function.Call(Hash.SET_PED_MOVEMENT_CLIPSET, Shopkeeper, "move_ped_crouched", 1048576000); 
            Function.Call(Hash.SET_PED_STRAFE_CLIPSET, Shopkeeper, "move_ped_crouched_strafing");
	        // The player is frozen and made invincible while the scene plays, and every exit path
	        // undoes both.
	        Script.Wait(500);
	        Game.Player.Character.FreezePosition = true;
	        Game.Player.Character.IsInvincible = true;
            Game.FadeScreenIn(1000);
            Script.Wait(750);
            AnimalArkShopUIPet.Visible = true;
            PlayDialogue(Shopkeeper,"SHOP_GREET");
			// Starts the banter deadline, although banter plays only while IsShowcasing, which
			// this visit does not set.
			ShopkeeperBanterTimeout();
			IsShopping = true;
            IsShoppingPet = true;
		}

		if (Game.IsControlJustPressed(0, GTA.Control.Context) && CanShop && IsShopping == false && !MenuPool.IsAnyMenuOpen() && !HasPet)
		{
			// Reset so a flag left from earlier cannot fire the handover as soon as the visit
			// opens.
			IsBought = false;
			Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), true);
			Game.FadeScreenOut(500);
			Script.Wait(1000);
			Vector3 v = new Vector3();
			Vector3 rot = new Vector3();
			rot.X = -30f;
			v.X = 552.1f;
	        v.Y = 2808.237f;
	        v.Z = 42.106f;
	        ShopCamera = World.CreateCamera(v, rot, 60f);
			World.RenderingCamera = ShopCamera;
            Shopkeeper = World.CreatePed(416176080, new Vector3(552.061f, 2805.018f, 42.252f), 340.657f);
            Random rnd = new Random();
	        for (int i = 0; i < 12; i++)
	        {
	            for (int k = 0; k < 100; k++)
	            {
	                int drawable = rnd.Next(10);
	                int texture = rnd.Next(10);
	                
	                if (Function.Call<bool>(Hash.IS_PED_COMPONENT_VARIATION_VALID, Shopkeeper, i, drawable, texture))
	                {
	                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Shopkeeper, i, drawable, texture, 0);
	                    break;
	                }
	            }
	        }
            Shopkeeper.RelationshipGroup = Game.Player.Character.RelationshipGroup;
            
            ShowcaseAnimal = World.CreatePed(1462895032, new Vector3(551.305f, 2806.275f, 42.239f));
			ShowcaseAnimal.Heading = 336.882f;
			// The first item's description is set here to match the index the menu opens on.
			CatItem.Description = "The domestic cat is a small, usually furry, domesticated, and carnivorous mammal. They are often called housecats when kept as an indoor pet or simply cats when there is no need to distinguish them from other felids and felines.";
			Vehicle vehicle = World.GetClosestVehicle(Shopkeeper.Position, 50f);
			if (vehicle != null)
			{
				vehicle.Delete();
			}
	        ShopCamera.PointAt(ShowcaseAnimal);
			Shopkeeper.Task.LookAt(ShowcaseAnimal);
            Shopkeeper.AlwaysKeepTask = true;
            Function.Call(Hash.SET_PED_MOVEMENT_CLIPSET, Shopkeeper, "move_ped_crouched", 1048576000); 
            Function.Call(Hash.SET_PED_STRAFE_CLIPSET, Shopkeeper, "move_ped_crouched_strafing");
	        Script.Wait(500);
	        Game.Player.Character.FreezePosition = true;
	        Game.Player.Character.IsInvincible = true;
            Game.FadeScreenIn(1000);
            Script.Wait(750);
            AnimalArkShopUI.Visible = true;
            PlayDialogue(Shopkeeper,"SHOP_GREET");
			ShopkeeperBanterTimeout();
			IsShopping = true;
			IsShowcasing = true;
		}
		
		// Showcase rotation and appearance control
	    if (IsShopping && IsShowcasing)
        {
        	if (e.KeyCode == Keys.Q && ShowcaseAnimal.Exists())
        	{
        		// Each press of Q turns the animal 10 degrees. E turns it 10 degrees the other way.
        		ShowcaseAnimal.Heading += 10;
        	}
        	
        	if (e.KeyCode == Keys.E && ShowcaseAnimal.Exists())
        	{
        		ShowcaseAnimal.Heading -= 10;
        	}
        	
        	// Uses the same random slot scheme as the shopkeeper; changes stay on the showcase ped
        	// and carry over to the clone on purchase.
        	if (e.KeyCode == Keys.Space && ShowcaseAnimal.Exists())
	        {
	            Random rnd = new Random();
	            for (int i = 0; i < 12; i++)
	            {
	                for (int k = 0; k < 100; k++)
	                {
	                    int drawable = rnd.Next(10);
	                    int texture = rnd.Next(10);
	                    
	                    if (Function.Call<bool>(Hash.IS_PED_COMPONENT_VARIATION_VALID, ShowcaseAnimal, i, drawable, texture))
	                    {
	                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ShowcaseAnimal, i, drawable, texture, 0);
	                        break;
	                    }
	                }
	            }
			}
        }
        
        // Cheat control
        if (Game.IsControlJustPressed(0, GTA.Control.EnterCheatCode) && !MenuPool.IsAnyMenuOpen())
		{
        	// Only flags the poll; Animals4FreeCheat reads the on-screen keyboard result from the
        	// next tick on.
        	IsCheatConsoleOpen = true;
        }
        
        // This is parsed on every key press, ignoring case. Enum.Parse throws ArgumentException if
        // the ini value is not a Keys member name. The default "O" comes from ParseSettings.
        Keys interactionKey = (Keys)Enum.Parse(typeof(Keys), interKey, true);
        
  		// Works anywhere, inside or outside the shop, whenever a pet is owned.
  		if (e.KeyCode == interactionKey && HasPet)
        {
        	PetInteractionMenu.Visible = true;
        }
	}

	/// <summary>
	/// Stores an absolute deadline so OnTick can compare it against Game.GameTime.
	/// </summary>
	private void ShopkeeperBanterTimeout()
	{
		shopKeeperBanterTimerWaiter = Game.GameTime + shopKeeperBanterTimerInterval;
		shopKeeperBanterTimerStarted = true;
	}

	/// <summary>
	/// Uses the same absolute-deadline scheme with the 5000 ms warning interval.
	/// </summary>
	private void WarnTimeout()
	{
		warnTimerWaiter = Game.GameTime + warnTimerInterval;
		warnTimerStarted = true;
	}
	
	/// <summary>
	/// No floor is applied here; every paid call is preceded by a Money &gt;= price check.
	/// </summary>
	void Pay(int price)
    {
        Game.Player.Money -= price;
    }

    /// <summary>
    /// Example: health 197 plus 5 gives Math.Min(202, 200) = 200.
    /// </summary>
    void AddPetHealth(int health)
    {
        // Health is capped at MaxHealth, so the food handlers' "== 200" branch still matches once
        // the pet is full.
        Pet.Health = Math.Min(Pet.Health + health, Pet.MaxHealth);
    }

	/// <summary>
	/// Status 1 with the exact, case-sensitive text "ANIMALS4FREE" toggles IsFree; statuses 2 and 3
	/// just stop polling. The first block only activates, and when it does it clears
	/// IsCheatConsoleOpen, so the second block skips in that tick instead of flipping the cheat
	/// back off.
	/// </summary>
	private void Animals4FreeCheat()
    {
        if (IsCheatConsoleOpen)
        {
            if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 1)
            {
                if (Function.Call<string>(Hash.GET_ONSCREEN_KEYBOARD_RESULT) == "ANIMALS4FREE" && IsFree != true)
                {
                    UI.Notify("Cheat activated:\n100% Discount at Animal Ark.");
                    IsCheatConsoleOpen = false;
                    IsFree = true;
                }
            }
            else if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 2)
            {
                IsCheatConsoleOpen = false;
            }
            else if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 3)
            {
                IsCheatConsoleOpen = false;
            }
        }
        
        // Reached with the console still open only when the first block did not activate, as when
        // IsFree was already true, so the same text then deactivates it.
        if (IsCheatConsoleOpen)
        {
            if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 1)
            {
                if (Function.Call<string>(Hash.GET_ONSCREEN_KEYBOARD_RESULT) == "ANIMALS4FREE" && IsFree)
                {
                    UI.Notify("Cheat deactivated:\n100% Discount at Animal Ark.");
                    IsCheatConsoleOpen = false;
                    IsFree = false;
                }
            }
            else if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 2)
            {
                IsCheatConsoleOpen = false;
            }
            else if (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 3)
            {
                IsCheatConsoleOpen = false;
            }
        }
    }
}
