/*
 * Each test builds a fresh world with the AnimalArk scripts, moves the player and presses keys
 * through Host, then checks what Host recorded: help text, drawn menu lines, speech,
 * notifications, blips, camera and peds. GoTo teleports the player and lets 100 ms run, so the
 * script sees the new spot. BuyCat buys the first shelter animal for exactly its $900 price and
 * returns the pet. Turntable reads the ped that the rendering camera points at, so it works only
 * while a shop is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

// The jobs of AnimalArk, driven through the stand-in as the example drives it. The stand-in's world
// is shared, so the tests stay in this one class, which xunit runs one test at a time.
public class AnimalArkTests
{
	static readonly Vector3 Door = new Vector3(562.424f, 2740.543f, 42.724f);
	const string CantAfford = "Sorry - you cannot afford this item.";

	/// <summary>
	/// Host's state is static and outlives a test, so Reset must come before Start; otherwise the
	/// new scripts would join the last test's world.
	/// </summary>
	public AnimalArkTests()
	{
		Host.Reset();
		Host.Start(typeof(AnimalArk).Assembly);
	}

	static void Press(params Keys[] keys)
	{
		foreach (Keys key in keys)
		{
			Host.Press(key);
		}
	}

	static void GoTo(Vector3 position)
	{
		Game.Player.Character.Position = position;
		Host.Run(100);
	}

	static Ped Player => Game.Player.Character;
	static Ped Turntable => (Ped)World.RenderingCamera.Target;
	/// <summary>
	/// Single throws when no ped, or more than one, has this model hash, so a missing or doubled
	/// shopkeeper fails the test.
	/// </summary>
	static Ped Shopkeeper => Host.Entities.OfType<Ped>().Single(p => p.Model.Hash == 416176080);
	/// <summary>
	/// Gives null when no ped is in the player's group, which is how tests check that no pet
	/// exists.
	/// </summary>
	static Ped Pet => Host.Entities.OfType<Ped>().SingleOrDefault(p => p.Group == Game.Player.Group);

	static Ped BuyCat()
	{
		Game.Player.Money = 900;
		GoTo(Door);
		// E opens the shelter with Cat selected, and Return buys it.
		Press(Keys.E, Keys.Return);
		return Pet;
	}

	static void AssertBackAtTheDoor()
	{
		Assert.Null(World.RenderingCamera);
		Assert.Equal(new Vector3(562.985f, 2736.531f, 42.06f), Player.Position);
		Assert.False(Player.FreezePosition);
		Assert.False(Player.IsInvincible);
	}

	[Fact]
	public void Start_WritesTheBannerAndShowsTheShopAtTheDoor()
	{
		string banner = Path.Combine(Path.GetTempPath(), "AnimalArkShelter.shopui_title_animalark.png");
		// Deletes the banner and starts the scripts again, because the constructor has already
		// written it; the assert then shows that Start writes it.
		File.Delete(banner);
		Host.Reset();
		Host.Start(typeof(AnimalArk).Assembly);
		Assert.True(File.Exists(banner));

		GoTo(Door);
		Assert.Equal("SHR_MENU", Host.HelpText);
		Blip blip = Host.Blips.Single();
		Assert.Equal(273, (int)blip.Sprite);
		Assert.True(blip.IsShortRange);
		Assert.Equal("BSS_BSTR_51", blip.Name);
		// Host keeps only the last frame's markers, so one entry means the door marker is drawn
		// each frame.
		Assert.Equal(new[] { "UpsideDownCone at (562.424, 2740.543, 42.724)" }, Host.Markers);
	}

	[Fact]
	public void AtTheDoorWhileWanted_TheShopWarnsEveryFiveSecondsAndStaysShut()
	{
		Game.Player.WantedLevel = 1;
		GoTo(Door);
		Assert.Equal("LOSE_WANTED", Host.HelpText);
		// With the 100 ms of GoTo, 4.1 s have passed and one warning has played; at 5.1 s there
		// are two.
		Host.Run(4000);
		Assert.Single(Host.Speech, s => s.EndsWith(": SHOP_NO_COPS"));
		Host.Run(1000);
		Assert.Equal(2, Host.Speech.Count(s => s.EndsWith(": SHOP_NO_COPS")));

		Press(Keys.E);
		Assert.Null(World.RenderingCamera);
		Assert.Empty(Host.Texts);
	}

	[Fact]
	public void EnteringWithoutAPet_ShowsTheShowcase()
	{
		GoTo(Door);
		Press(Keys.E);
		Assert.Equal("a_c_cat_01", Turntable.Model.ToString());
		// The first ten drawn lines are the subtitle and the nine items; the description and
		// buttons come after.
		Assert.Equal(new[] { "Animal Ark Shelter", "> Cat  $900", "  Chicken  $10000", "  Husky  $1250", "  Labrador Retriever  $2000",
			"  Poodle  $1670", "  Pug  $1080", "  Rottweiler  $1340", "  Austrailian Shepherd  $1550", "  West Highland White Terrier  $1780" },
			Host.Texts.Take(10));
		Assert.True(Player.FreezePosition);
		Assert.True(Player.IsInvincible);
		Assert.Equal("look at " + Turntable, Shopkeeper.CurrentTask);
		Assert.Equal(new[] { Shopkeeper + ": SHOP_GREET" }, Host.Speech);

		// Fifteen seconds in the shop give the shopkeeper time to speak a banter line.
		Host.Run(15000);
		Assert.Contains(Shopkeeper + ": SHOP_BANTER", Host.Speech);
	}

	[Fact]
	public void BrowsingTheShowcase_SwapsTheAnimalAndItsDescription()
	{
		GoTo(Door);
		Press(Keys.E);
		Ped cat = Turntable;
		Press(Keys.Down);
		Assert.False(cat.Exists());
		Assert.Equal("a_c_hen", Turntable.Model.ToString());
		Assert.Equal("look at " + Turntable, Shopkeeper.CurrentTask);
		Assert.Contains(Host.Texts, t => t.StartsWith("The chicken is a domesticated fowl"));

		// Up from Chicken goes to Cat, then wraps: (0 + 9 - 1) % 9 = 8, the last item.
		Press(Keys.Up, Keys.Up);
		Assert.Equal("a_c_westy", Turntable.Model.ToString());
		Assert.Contains(Host.Texts, t => t.StartsWith("The West Highland White Terrier"));
	}

	[Fact]
	public void TheShowcaseAnimal_TurnsWithQAndEAndChangesItsLookWithSpace()
	{
		GoTo(Door);
		Press(Keys.E);
		Ped cat = Turntable;
		float heading = cat.Heading;
		// In the showcase, Q turns the animal by +10 degrees and each E by -10, so E does not open
		// the shop here.
		Press(Keys.Q);
		Assert.Equal(heading + 10f, cat.Heading, 3);
		Press(Keys.E, Keys.E);
		Assert.Equal(heading - 10f, cat.Heading, 3);

		Assert.Empty(cat.Components);
		Press(Keys.Space);
		Assert.NotEmpty(cat.Components);
	}

	[Fact]
	public void BuyingAnAnimal_PaysWhenThePlayerCanAffordIt()
	{
		Game.Player.Money = 899;
		GoTo(Door);
		// Space changes the cat's look first, so the check at 1145 shows that the pet keeps the
		// components it was shown with.
		Press(Keys.E, Keys.Space, Keys.Return);
		Assert.Equal(899, Game.Player.Money);
		Assert.Contains(CantAfford, Host.Texts);
		Assert.Null(Pet);

		Ped cat = Turntable;
		Game.Player.Money = 1000;
		Press(Keys.Return);
		Assert.Equal(100, Game.Player.Money);
		Assert.Equal(cat.Model, Pet.Model);
		Assert.Equal(cat.Components, Pet.Components);
		Assert.Equal(200, Pet.Health);
		Assert.True(Pet.CurrentBlip.IsFriendly);
		Assert.False(cat.Exists());
		Assert.Contains("You now have access to the Pet Interaction Menu.", Host.Notifications);
		AssertBackAtTheDoor();
	}

	[Fact]
	public void LeavingTheShowcase_SaysGoodbyeAndPutsThePlayerBack()
	{
		GoTo(Door);
		Press(Keys.E);
		Ped cat = Turntable, shopkeeper = Shopkeeper;
		// Host.Speak drops a line while the ped is still speaking, so the greeting must end first
		// or the goodbye would be lost.
		Host.Run(Host.SpeechTime);
		Press(Keys.Back);
		Assert.Empty(Host.Texts);
		Assert.Contains(shopkeeper + ": SHOP_GOODBYE", Host.Speech);
		Assert.False(cat.Exists());
		Assert.False(shopkeeper.Exists());
		AssertBackAtTheDoor();
	}

	[Fact]
	public void EnteringWithAPet_ShowsThePetStoreWithThePetOnTheTurntable()
	{
		Ped pet = BuyCat();
		GoTo(Door);
		Press(Keys.E);
		Assert.Equal(new[] { "Animal Ark Pet Store", "> Bitch'n'Dog Food  $1", "  Pussy Clean Nips  $2", "  Fish and Shit Special  $4", "  Donate Pet" },
			Host.Texts.Take(5));
		Assert.Same(pet, Turntable);
		Assert.Equal(new Vector3(551.305f, 2806.275f, 42.239f), pet.Position);
		Assert.Equal("Pet Health: 200", Host.Subtitle);
	}

	[Fact]
	public void BuyingFood_HealsThePetUpToFullForItsPrice()
	{
		Ped pet = BuyCat();
		pet.Health = 190;
		Game.Player.Money = 10;
		GoTo(Door);
		// Down twice selects the $4 food, which heals 190 to 200 and leaves $10 - $4 = $6; a
		// second buy at full health costs nothing.
		Press(Keys.E, Keys.Down, Keys.Down, Keys.Return);
		Assert.Equal(200, pet.Health);
		Assert.Equal(6, Game.Player.Money);
		Press(Keys.Return);
		Assert.Contains("Pet Health is already full.", Host.Texts);
		Assert.Equal(6, Game.Player.Money);

		pet.Health = 180;
		// Up selects the $2 food: 180 + 10 = 190 for $2. The next Up selects the $1 food: 190 + 5
		// = 195 for $1.
		Press(Keys.Up, Keys.Return);
		Assert.Equal(190, pet.Health);
		Assert.Equal(4, Game.Player.Money);
		Press(Keys.Up, Keys.Return);
		Assert.Equal(195, pet.Health);
		Assert.Equal(3, Game.Player.Money);

		Game.Player.Money = 0;
		Press(Keys.Return);
		Assert.Contains(CantAfford, Host.Texts);
		Assert.Equal(195, pet.Health);
	}

	[Fact]
	public void DonatingThePet_ThanksAndTakesItForGood()
	{
		Ped pet = BuyCat();
		GoTo(Door);
		Press(Keys.E);
		Ped shopkeeper = Shopkeeper;
		Host.Run(Host.SpeechTime);
		// Three Downs reach Donate Pet, the fourth item.
		Press(Keys.Down, Keys.Down, Keys.Down, Keys.Return);
		Assert.Contains(shopkeeper + ": GENERIC_THANKS", Host.Speech);
		Assert.False(pet.Exists());
		AssertBackAtTheDoor();

		GoTo(Door);
		Press(Keys.E);
		Assert.Equal("Animal Ark Shelter", Host.Texts.First());
	}

	[Fact]
	public void LeavingThePetStore_BringsThePetBackIntoTheGroup()
	{
		Ped pet = BuyCat();
		GoTo(Door);
		Press(Keys.E);
		// While it stands on the turntable, the pet is out of the player's group.
		Assert.Null(Pet);
		Host.Run(Host.SpeechTime);
		Press(Keys.Back);
		Assert.Same(pet, Pet);
		Assert.Equal(Door, pet.Position);
		AssertBackAtTheDoor();
	}

	[Fact]
	public void PetInteractionMenu_WaitsAttacksChecksHealthAndTeleports()
	{
		Ped pet = BuyCat();
		// O is the default menu key; Return on the first item makes the pet wait, and the item
		// then reads Follow Me.
		Press(Keys.O, Keys.Return);
		Assert.True(pet.FreezePosition);
		Assert.Contains("> Follow Me", Host.Texts);
		Press(Keys.Return);
		Assert.False(pet.FreezePosition);
		Assert.Contains("> Wait Here", Host.Texts);

		GoTo(new Vector3(0f, 0f, 0f));
		// Three Downs reach the fourth item, which moves the pet to the player.
		Press(Keys.Down, Keys.Down, Keys.Down, Keys.Return);
		Assert.Equal(Player.Position, pet.Position);
		// Two Ups reach the second item, the attack. With no other ped near, it only notifies; a
		// ped 3 units away then becomes the target.
		Press(Keys.Up, Keys.Up, Keys.Return);
		Assert.Contains("No nearby pedestrian found!", Host.Notifications);
		Ped target = World.CreatePed("a_m_y_hipster_01", new Vector3(3f, 0f, 0f));
		Press(Keys.Return);
		Assert.Equal("fight against " + target, pet.CurrentTask);

		// Down selects the third item, which reports the pet's health.
		Press(Keys.Down, Keys.Return);
		Assert.Contains("Health: 200", Host.Notifications);
	}

	[Fact]
	public void PetInteractionMenu_OpensWithTheKeyThatTheIniNames()
	{
		string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(game, "scripts"));
		File.WriteAllText(Path.Combine(game, "scripts", "AnimalArkShelter.ini"), "[Controls]\nPetInteractionMenu=P\n");
		string folder = Environment.CurrentDirectory;
		// The script reads scripts/AnimalArkShelter.ini relative to the current folder while it is
		// created, so the folder is switched only for Start.
		Environment.CurrentDirectory = game;
		Host.Reset();
		Host.Start(typeof(AnimalArk).Assembly);
		Environment.CurrentDirectory = folder;

		BuyCat();
		Press(Keys.O);
		Assert.Empty(Host.Texts);
		Press(Keys.P);
		Assert.Equal("PET INTERACTION MENU", Host.Texts.First());
	}

	[Fact]
	public void TheCheatCode_TogglesTheFullDiscount()
	{
		Press(Keys.Oemtilde);
		Host.Type("ANIMALS4EVER");
		// The first code is wrong; the second keyboard is cancelled with Back, so Host.Type finds
		// no open keyboard and the text is ignored.
		Press(Keys.Oemtilde, Keys.Back);
		Host.Type("ANIMALS4FREE");
		Assert.Empty(Host.Notifications);

		Press(Keys.Oemtilde);
		Host.Type("ANIMALS4FREE");
		Assert.Equal(new[] { "Cheat activated:\n100% Discount at Animal Ark." }, Host.Notifications);
		GoTo(Door);
		Press(Keys.E);
		Assert.Contains("> Cat  FREE", Host.Texts);
		Press(Keys.Return);
		Assert.NotNull(Pet);
		// Money starts at 0 after Reset, so the purchase succeeds only through the discount.
		Assert.Equal(0, Game.Player.Money);

		Press(Keys.Oemtilde);
		Host.Type("ANIMALS4FREE");
		Assert.Contains("Cheat deactivated:\n100% Discount at Animal Ark.", Host.Notifications);
	}

	[Fact]
	public void ThePetsDeath_IsToldAndTheShelterSellsAgain()
	{
		Ped pet = BuyCat();
		// Health 0 makes IsDead true; the one blip left is the shop's.
		pet.Health = 0;
		Host.Run(100);
		Assert.Contains("Your pet has died.", Host.Notifications);
		Assert.Null(pet.CurrentBlip);
		Assert.Single(Host.Blips);

		GoTo(Door);
		Press(Keys.E);
		Assert.Equal("Animal Ark Shelter", Host.Texts.First());
	}
}
