/*
 * Sets up game-wide state through three static entry points that share no fields of their own. The
 * first links block colours to pets for scoring. The second builds the map controller and its
 * companion windows the first time it is needed. The third fills the purchase catalogue held by
 * PaymentManager. The catalogue is chosen from GameEnviroment.Instance: first by ChannelName,
 * then, for the "GooglePlay" channel, by CurSkin, and for one skin also by EditorChannel. Only
 * CheckMapInit checks whether its work was already done; the other two repeat their registrations
 * on every call.
 */
using UnityEngine;

/// <summary>
/// Holds only static methods and no fields, so nothing here carries state between calls; all state
/// lives in the managers and singletons the methods write to.
/// </summary>
public class Initor
{
	/// <summary>
	/// Links four block colours one-to-one with four pets through PetManager.Singleton, whose value
	/// is used without a null check, so that singleton has to be available before this runs.
	/// Colours not named here get no mapping from this method. What a second call does with a
	/// colour that is already mapped is decided by AddPetScoreColorMapping, not here.
	/// </summary>
	public static void InitPetScoreColor()
	{
		// Example of the pairing: a Purple block maps to Pet_Anole1. Green maps to Pet_Anole2,
		// Blue to Pet_Anole3 and Yellow to Pet_Anole4, so each pet here receives exactly one
		// colour.
		PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Purple, PetEnum.Pet_Anole1);
		PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Green, PetEnum.Pet_Anole2);
		PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Blue, PetEnum.Pet_Anole3);
		PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Yellow, PetEnum.Pet_Anole4);
	}

	/// <summary>
	/// Lazily builds the map layer. Once MapController.Instance is set, every later call skips the
	/// whole block, so callers can invoke it whenever a map is needed without repeating the setup
	/// or showing the map twice.
	/// </summary>
	public static void CheckMapInit()
	{
		// This null check is the only guard. If MapController.Instance is cleared elsewhere, the
		// next call builds a new controller and runs the full sequence again.
		if (MapController.Instance == null)
		{
			// The new object is not stored in a local, yet the next line reads
			// MapController.Instance straight away. The code therefore depends on this constructor
			// filling that static instance; if it did not, Init would throw a
			// NullReferenceException.
			new CookyMapController();
			// Init, ShowMapObj and the later stage checks all go through the same static instance,
			// and Init is called before anything else touches it. Keep new map calls below this
			// line so they act on an initialised controller.
			MapController.Instance.Init();
			MapController.Instance.ShowMapObj();
			// Both window requests ignore their return values. They are made for their effect on
			// UIWindowManager during first map setup, not to use the windows here.
			UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
			UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
			// Inside the same guard, so from this path it runs only when the map is being built
			// for the first time.
			FlyEffectManager.CheckInit();
			// The area's stages are hidden only when the current stage is the first one of its
			// area. On any other stage nothing more is done, and the map stays as the earlier
			// calls set it up.
			if (MapController.Instance.IsAreaFirstStage())
			{
				MapController.Instance.HideAreaStages();
			}
		}
	}

	/// <summary>
	/// Builds the purchase catalogue for the running channel. ChannelName is compared with ordinary
	/// C# string equality, which is exact and case-sensitive and returns false rather than throwing
	/// when the value is null. So a null or unknown channel name drops into the final else branch.
	/// Each AddPaymentItem call takes, by position, a numeric id, a title, a product id string, a
	/// price label, a float price, a coin amount and a PurchaseMethod, and returns the new item so
	/// the lines after it can set more fields on it.
	/// </summary>
	public static void InitPayment()
	{
		// Holds only the most recently added item. Each AddPaymentItem result replaces the
		// previous reference, so a setting such as adjustKey or AddMaxHeartCount must come
		// directly after the call that created its item. Moved one line later, it would land on
		// the next item instead.
		PaymentManager.PaymentItem paymentItem = null;
		// The "AE" channel registers ids 0–4. Its price labels are string.Empty, where every other
		// branch passes a "$" label. PayingMethod is not assigned here, so the manager keeps
		// whatever value it already had.
		if (GameEnviroment.Instance.ChannelName == "AE")
		{
			// The starter package passes 0 coins. Whatever it grants beyond that is not set by
			// this method.
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "MelraRel.ComeOnCooky.StartPackage", string.Empty, 0.99f, 0, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "MelraRel.ComeOnCooky.100CoinsPackage", string.Empty, 0.99f, 100, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "MelraRel.ComeOnCooky.550CoinsPackage", string.Empty, 4.99f, 550, PurchaseMethod.None);
			// In this branch the heart bonus, AddMaxHeartCount = 6 on the item's default sub-item,
			// starts at id 2: ids 2, 3 and 4 get it, while ids 0 and 1 do not. "Android_Apus" also
			// starts at id 2, but "MG", "GooglePlay" and the fallback branch start one tier later,
			// at id 3.
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "MelraRel.ComeOnCooky.1100CoinsPackage", string.Empty, 9.99f, 1100, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "MelraRel.ComeOnCooky.2400CoinsPackage", string.Empty, 19.99f, 2400, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
		}
		else if (GameEnviroment.Instance.ChannelName == "MG")
		{
			// "MG" sets the manager-wide PayingMethod to WP_MG before adding any items. Every item
			// is still registered with PurchaseMethod.None, as in all other branches. The seven
			// items take ids 0–6, and the coin amounts 100, 600, 1300, 2900, 6000 and 16000 differ
			// from the other channels.
			PaymentManager.GetInstance().PayingMethod = PurchaseMethod.WP_MG;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "2740B32594DD376", "$0.99", 0.99f, 0, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "92D3564934F3974", "$0.99", 0.99f, 100, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "600 gold coins", "250AC1B83C22DC0", "$4.99", 4.99f, 600, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1300 gold coins", "DB9C940E56140FA", "$9.99", 9.99f, 1300, PurchaseMethod.None);
			// From id 3 upward, ids 3, 4, 5 and 6 get the six-heart bonus; ids 0–2 do not.
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "2900 gold coins", "9977BC9BC24912F", "$19.99", 19.99f, 2900, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6000 gold coins", "FA8875B495C01C9", "$39.99", 39.99f, 6000, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			// The top tier passes 74f as the float price and "$74.00" as the label. The two are
			// separate arguments, so changing one price never updates the other; both have to be
			// edited together.
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "16000 gold coins", "E568C4605F0A292", "$74.00", 74f, 16000, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
		}
		else if (GameEnviroment.Instance.ChannelName == "Android_Apus")
		{
			// "Android_Apus" leaves PayingMethod untouched, like "AE". It registers ids 0–4 with
			// the same coin amounts as "AE" (0, 100, 550, 1100, 2400), but with "$" price labels
			// filled in.
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cooky.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cooky.100Coins", "$0.99", 0.99f, 100, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "com.landetro.cooky.550Coins", "$4.99", 4.99f, 550, PurchaseMethod.None);
			// Heart bonus from id 2 here, so ids 2, 3 and 4 carry AddMaxHeartCount = 6.
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "com.landetro.cooky.1100Coins", "$9.99", 9.99f, 1100, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "com.landetro.cooky.2400Coins", "$19.99", 19.99f, 2400, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
		}
		else if (GameEnviroment.Instance.ChannelName == "GooglePlay")
		{
			// PayingMethod becomes Unity_IAP before CurSkin is checked. If CurSkin matches none of
			// the skins below, this assignment still happens but no items are added, which leaves
			// the catalogue empty as far as this method is concerned.
			PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
			// Every skin under "GooglePlay" uses the same layout of sixteen items, ids 0–15. Ids
			// 0–6 form a coin ladder of 0, 100, 700, 1450, 3000, 6200 and 18000 coins, priced 0.99
			// up to 99.99. Ids 3–6 carry the six-heart bonus. Ids 7–15 are zero-coin packs priced
			// from 0.99 to 49.99. The skins differ only in product id strings and in whether
			// adjustKey is set.
			if (GameEnviroment.Instance.CurSkin == SkinName.Cookie)
			{
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookiecrush.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				// In this skin each item is followed at once by an adjustKey assignment. The key
				// strings are passed through unchanged; keep each one directly under its own
				// AddPaymentItem call, because paymentItem moves on to the next item at the next
				// call.
				paymentItem.adjustKey = "a5d92t";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookiecrush.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem.adjustKey = "a5d92t";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookiecrush.coins600", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem.adjustKey = "t0wyzr";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookiecrush.coins1300", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				paymentItem.adjustKey = "3roasl";
				// Ids 3, 4, 5 and 6 get AddMaxHeartCount = 6 in every skin branch under
				// "GooglePlay".
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookiecrush.coins2900", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.adjustKey = "7l8mhp";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookiecrush.coins6000", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.adjustKey = "7o03yt";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookiecrush.coins16000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.adjustKey = "o54yyq";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				// Ids 7–15 pass 0 coins and no heart bonus, so their contents are not expressed by
				// these arguments. The id 7 label here is written "$.99", while its float price is
				// 0.99f like the starter package.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.cookiecrush.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.cookiecrush.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.cookiecrush.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.cookiecrush.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.cookiecrush.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.cookiecrush.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.cookiecrush.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.cookiecrush.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.cookiecrush.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
			{
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.candyworld.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.candyworld.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.candyworld.coins600", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.candyworld.coins1300", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.candyworld.coins2900", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.candyworld.coins6000", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.candyworld.coins16000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.candyworld.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.candyworld.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.candyworld.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.candyworld.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.candyworld.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.candyworld.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.candyworld.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.candyworld.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.candyworld.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
			{
				// For this skin the product id set depends on EditorChannel: Channel.GooglePlay
				// selects one set, and any other Channel value selects the other. EditorChannel is
				// checked separately from ChannelName, which already equals "GooglePlay" on this
				// path. Ids, titles, prices, coins and heart bonuses are identical in both
				// sub-branches.
				if (GameEnviroment.Instance.EditorChannel == Channel.GooglePlay)
				{
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.gardetec.sweet.candy.cookie.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.gardetec.sweet.candy.cookie.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.gardetec.sweet.candy.cookie.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.gardetec.sweet.candy.cookie.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
					// Heart bonus on ids 3–6, matching the other skins.
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.gardetec.sweet.candy.cookie.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.gardetec.sweet.candy.cookie.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.gardetec.sweet.candy.cookie.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.gardetec.sweet.candy.cookie.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.gardetec.sweet.candy.cookie.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.gardetec.sweet.candy.cookie.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.gardetec.sweet.candy.cookie.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.gardetec.sweet.candy.cookie.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.gardetec.sweet.candy.cookie.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.gardetec.sweet.candy.cookie.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.gardetec.sweet.candy.cookie.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.gardetec.sweet.candy.cookie.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
				}
				else
				{
					// Reached when EditorChannel is anything other than Channel.GooglePlay. Only
					// the product id strings differ from the sub-branch above.
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.zalletor.candy.cookie.free.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.zalletor.candy.cookie.free.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.zalletor.candy.cookie.free.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.zalletor.candy.cookie.free.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
					// Heart bonus on ids 3–6 here too.
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.zalletor.candy.cookie.free.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.zalletor.candy.cookie.free.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.zalletor.candy.cookie.free.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
					paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.zalletor.candy.cookie.free.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.zalletor.candy.cookie.free.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.zalletor.candy.cookie.free.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.zalletor.candy.cookie.free.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.zalletor.candy.cookie.free.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.zalletor.candy.cookie.free.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.zalletor.candy.cookie.free.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.zalletor.candy.cookie.free.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
					paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.zalletor.candy.cookie.free.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
				}
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
			{
				// Follows the CandyWorld pattern: sixteen items, heart bonus on ids 3–6, and no
				// adjustKey.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.cookieblast.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.cookieblast.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.cookieblast.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.cookieblast.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6.
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.cookieblast.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.cookieblast.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.cookieblast.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.cookieblast.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.cookieblast.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.cookieblast.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.cookieblast.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.cookieblast.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.cookieblast.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.cookieblast.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.cookieblast.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.cookieblast.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
			{
				// Also follows the CandyWorld pattern: sixteen items, heart bonus on ids 3–6, and
				// no adjustKey.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.fishcrush.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.fishcrush.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.fishcrush.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.fishcrush.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6.
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.fishcrush.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.fishcrush.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.fishcrush.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.fishcrush.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.fishcrush.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.fishcrush.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.fishcrush.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.fishcrush.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.fishcrush.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.fishcrush.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.fishcrush.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.fishcrush.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
			{
				// Every one of the sixteen items sets its own adjustKey straight after creation.
				// For ids 3–6 the key is set before the heart bonus; the two go to different
				// fields of the same item, so their relative order does not matter.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jewel.mania.crush.pop.free.starterpack.0.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "pkjnt0";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jewel.mania.crush.pop.free.100coins.0.99", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem.adjustKey = "htf6fz";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jewel.mania.crush.pop.free.700coins.4.99", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem.adjustKey = "odtyhk";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jewel.mania.crush.pop.free.1450coins.9.99", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				paymentItem.adjustKey = "s2gc3o";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jewel.mania.crush.pop.free.3000coins.19.99", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.adjustKey = "46qwbe";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jewel.mania.crush.pop.free.6200coins.39.99", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.adjustKey = "e0guk4";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jewel.mania.crush.pop.free.18000coins.99.99", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.adjustKey = "4og3on";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				// Unlike most other skins, the id 7 label here is "$0.99" rather than "$.99". The
				// float price is 0.99f either way.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jewel.mania.crush.pop.free.supervaluable.0.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "5hgn0y";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jewel.mania.crush.pop.free.economypack.4.99", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "fymi6g";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jewel.mania.crush.pop.free.heartpack.9.99", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "vj0j6d";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jewel.mania.crush.pop.free.levelpack.29.99", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "7ls73n";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jewel.mania.crush.pop.free.limitedvaluable.4.99", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "2dl8ly";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jewel.mania.crush.pop.free.limitedneed.14.99", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "953sxw";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jewel.mania.crush.pop.free.limitedfans.29.99", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "726vfx";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jewel.mania.crush.pop.free.limitedluxury.49.99", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "58i6li";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jewel.mania.crush.pop.free.steppack.0.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "kvo3w6";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CandyMania)
			{
				// All sixteen items set an adjustKey, each directly after its own AddPaymentItem
				// call. Ids 3–6 also get the heart bonus.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.candy.mania.cookie.jam.free.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "hyejfj";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.candy.mania.cookie.jam.free.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem.adjustKey = "s3nkp1";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.candy.mania.cookie.jam.free.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem.adjustKey = "c8m6jm";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.candy.mania.cookie.jam.free.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				paymentItem.adjustKey = "yyl4qc";
				// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6.
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.candy.mania.cookie.jam.free.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.adjustKey = "2bfvfq";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.candy.mania.cookie.jam.free.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.adjustKey = "ex36it";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.candy.mania.cookie.jam.free.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.adjustKey = "v4regs";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.candy.mania.cookie.jam.free.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "6emvez";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.candy.mania.cookie.jam.free.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "nywkqg";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.candy.mania.cookie.jam.free.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "n4tjms";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.candy.mania.cookie.jam.free.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "lhqx2r";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.candy.mania.cookie.jam.free.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "7ffur5";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.candy.mania.cookie.jam.free.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "vmvyoz";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.candy.mania.cookie.jam.free.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "qinlqa";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.candy.mania.cookie.jam.free.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "2pmn8k";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.candy.mania.cookie.jam.free.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "2aen7w";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
			{
				// Sixteen items with no adjustKey. Product id strings are passed through as given,
				// and heart bonuses fall on ids 3–6.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600112.jelly.jam.fruit.match.cookie.starterpack.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600112.jelly.jam.fruit.match.cookie.coins100.099", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600112.jelly.jam.fruit.match.cookie.coins700.499", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600112.jelly.jam.fruit.match.cookie.coins1450.999", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6.
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins3000.1999", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600112.jelly.jam.fruit.match.cookie.coins6200.3999", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins18000.9999", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600112.jelly.jam.fruit.match.cookie.pack3.99", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600112.jelly.jam.fruit.match.cookie.pack4.499", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600112.jelly.jam.fruit.match.cookie.pack5.999", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600112.jelly.jam.fruit.match.cookie.pack6.2999", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600112.jelly.jam.fruit.match.cookie.pack7.499", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600112.jelly.jam.fruit.match.cookie.pack8.1499", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600112.jelly.jam.fruit.match.cookie.pack9.2999", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600112.jelly.jam.fruit.match.cookie.pack10.4999", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600112.jelly.jam.fruit.match.cookie.pack11.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
			{
				// All sixteen items set an adjustKey, each directly after its own AddPaymentItem
				// call. Ids 3–6 also get the heart bonus.
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.farm.crush.candy.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "hyejfj";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.farm.crush.candy.coins100", "$0.99", 0.99f, 100, PurchaseMethod.None);
				paymentItem.adjustKey = "s3nkp1";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.farm.crush.candy.coins700", "$4.99", 4.99f, 700, PurchaseMethod.None);
				paymentItem.adjustKey = "c8m6jm";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.farm.crush.candy.coins1450", "$9.99", 9.99f, 1450, PurchaseMethod.None);
				paymentItem.adjustKey = "yyl4qc";
				// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6.
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.farm.crush.candy.coins3000", "$19.99", 19.99f, 3000, PurchaseMethod.None);
				paymentItem.adjustKey = "2bfvfq";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.farm.crush.candy.coins6200", "$39.99", 39.99f, 6200, PurchaseMethod.None);
				paymentItem.adjustKey = "ex36it";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.farm.crush.candy.coins18000", "$99.99", 99.99f, 18000, PurchaseMethod.None);
				paymentItem.adjustKey = "v4regs";
				paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.farm.crush.candy.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "6emvez";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.farm.crush.candy.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "nywkqg";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.farm.crush.candy.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "n4tjms";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.farm.crush.candy.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "lhqx2r";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.farm.crush.candy.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "7ffur5";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.farm.crush.candy.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "vmvyoz";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.farm.crush.candy.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "qinlqa";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.farm.crush.candy.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "2pmn8k";
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.farm.crush.candy.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem.adjustKey = "2aen7w";
			}
		}
		else
		{
			// Catches any ChannelName not matched above, including null. PayingMethod becomes
			// Unity_IAP, and CurSkin is not consulted here. Ids 0–6 form the coin ladder of 0,
			// 100, 700, 1450, 3000, 6200 and 18000 coins, with the heart bonus on ids 3–6.
			PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookie.starterpack", "$0.99", 0.99f, 0, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookie.100coins", "$0.99", 0.99f, 100, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookie.700coins", "$4.99", 4.99f, 700, PurchaseMethod.None);
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookie.1450coins", "$9.99", 9.99f, 1450, PurchaseMethod.None);
			// Ids 3, 4, 5 and 6 carry AddMaxHeartCount = 6, as under "GooglePlay".
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookie.3000coins", "$19.99", 19.99f, 3000, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookie.6200coins", "$39.99", 39.99f, 6200, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookie.18000coins", "$99.99", 99.99f, 18000, PurchaseMethod.None);
			paymentItem.GetDefaultSubItem().AddMaxHeartCount = 6;
			// With OpenGift true, eight zero-coin packs are added at ids 7, 8 and 10–15. Id 9 is
			// skipped inside this block because it is added after the block on every path.
			// Example: OpenGift false yields ids 0–6 and 9, eight items in all; OpenGift true
			// yields all of 0–15, registered in the order 0–8, 10–15, 9. Titles here have no
			// numeric suffix, and ids 11–14 use "Mega_" where the "GooglePlay" branches use
			// "Limited_".
			if (GameEnviroment.Instance.OpenGift)
			{
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "com.landetro.cookie.pack3", "$.99", 0.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "com.landetro.cookie.pack4", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "com.landetro.cookie.pack6", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "com.landetro.cookie.pack7", "$4.99", 4.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "com.landetro.cookie.pack8", "$14.99", 14.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "com.landetro.cookie.pack9", "$29.99", 29.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "com.landetro.cookie.pack10", "$49.99", 49.99f, 0, PurchaseMethod.None);
				paymentItem = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "com.landetro.cookie.pack11", "$0.99", 0.99f, 0, PurchaseMethod.None);
			}
			// Heart_Pack, id 9, is the only zero-coin pack this branch registers regardless of
			// OpenGift. It is always the last item added, so anything that walks items in
			// registration order reaches it after ids 10–15 when gifts are on.
			paymentItem = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "com.landetro.cookie.pack5", "$9.99", 9.99f, 0, PurchaseMethod.None);
		}
	}
}
