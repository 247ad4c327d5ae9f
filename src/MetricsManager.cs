/*
 * Holds telemetry as process-wide static fields that gameplay code writes as play goes on, and
 * turns them into custom events for the NimbleBridge tracking component. SyncPersistedFields
 * copies long-lived player values from PersistedDataManager. ResetGameplayFields and
 * ResetChallengeFields put per-context values back to their starting values. SendPELBERIXPlayerData
 * packs the current values into up to nine numbered batches. SendPELBERIXCustomEvents and
 * SendErrorData send one event in the same slot layout, carrying the report ID, player ID, last
 * level, caller values and a timestamp. Every send returns without doing anything while tracking
 * is disabled.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Facebook.Unity;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Every member is static and the constructor does nothing, so all callers read and write the same
/// single set of telemetry values.
/// </summary>
public class MetricsManager
{
	/// <summary>
	/// Set only in SyncPersistedFields, and only when the app info manager exists. Until then it
	/// keeps its previous value, which starts empty.
	/// </summary>
	public static string telemetry_apv = string.Empty;			// App Version
	public static string telemetry_dev = string.Empty;			// Device Type
	public static string telemetry_os = string.Empty;			// OS Version
	public static string telemetry_lng = string.Empty;		// Language
	public static string telemetry_pid = string.Empty;		// Player ID
	/// <summary>
	/// Starts at -1, and neither reset method touches it. A send made before anything assigns it
	/// reports "-1".
	/// </summary>
	public static int telemetry_llp  = -1;						// Last Level Played
	/// <summary>
	/// This flag and telemetry_jail are overwritten at the start of every SendPELBERIXPlayerData
	/// call that gets past the enabled check. Values set elsewhere are replaced before they are
	/// sent.
	/// </summary>
	public static bool telemetry_crack;			      			// Crack
	public static bool telemetry_jail;				       		// Jail
	public static bool telemetry_hm;						   		// High Roller
	public static int telemetry_sf;								// Starting Coins
	public static int telemetry_st;							    // Starting Tickets
	public static int telemetry_csc;								// Current Star count
	public static int telemetry_scr;     						    // Sum Current Ranking
	public static int telemetry_lb;								// Live Balance
	public static int telemetry_cll;								// Currently Linked Levels
	public static string telemetry_mu = string.Empty;								// Map Update
	public static int telemetry_fbp;				        	    // Friends Beaten
	public static int telemetry_fbb;     						    // FB Boss Points
	public static int telemetry_cfw;								// Weeks Played in Current Event
	public static int telemetry_gph;			                  	// Good Peggles Hit
	public static int telemetry_pph;        						    // Perfect Peggles Hit		
	public static bool telemetry_faw;									// Free Aim Win
	public static string telemetry_abti = string.Empty;								// Active Booster Types
	public static string telemetry_xyc = string.Empty;		                    		// XYC Experiment
	public static int telemetry_mlp;				            	// Max Level Played
	public static int telemetry_ss;								    // Shot Strength
	public static int telemetry_bbp = 0;  						    // Bonus Bucket Points
	public static int telemetry_sob;								// Shots on This Board
	public static int telemetry_rob;								// Rainbows on This Board
	public static int telemetry_rbc = 0;							// Rainbows Cleared
	public static int telemetry_sbc = 0;							// Shots Before Clear
	/// <summary>
	/// Sent as keyValue01 in every event this class builds, with telemetry_pid as keyValue02. These
	/// are the only values shared by all batches. No method here changes it, so it carries over
	/// across resets.
	/// </summary>
	public static int telemetry_rid;								// Report ID
	public static int telemetry_cf = 0;				    			// Critical Failures
	public static int telemetry_bls = 0;			    			// Branch Length Score
	/// <summary>
	/// This and the other boost balances down to telemetry_pbb start at -1.
	/// LoadBoostInventoryBalance replaces them with live inventory counts on each player-data send,
	/// so -1 can only appear before the first such send.
	/// </summary>
	public static int telemetry_gpb = -1;							// Green Peg Boost Balance
	public static int telemetry_ppb = -1;							// Purple Peg Boost Balance
	public static int telemetry_smb = -1;							// Super Master Boost Balance
	public static int telemetry_tbb = -1;							// Time Bomb Boost Balance
	public static int telemetry_rfb = -1;							// Ring Of Fire Boost Balance
	public static int telemetry_ebb = -1;							// Extra Ball Boost Balance
	public static int telemetry_sgb = -1;							// Super Guide Boost Balance
	public static int telemetry_rbb = -1;							// Rainbow Ball Boost Balance
	public static int telemetry_enb = -1;							// Egg Net Boost Balance
	public static int telemetry_pbb = -1;							// Pyro Ball Boost Balance
	/// <summary>
	/// Sent through float.ToString, which formats with the current culture. Reset to 0 by
	/// ResetGameplayFields.
	/// </summary>
	public static float telemetry_afps = 0f;						// Average FPS
	public static int telemetry_cfps = 0;							// Choking FPS Count
	public static string telemetry_ldn = string.Empty;   							// Longest Drought Name
	public static int telemetry_mig = -1;								// Most Important Goal
	public static int telemetry_swtc;								// Shop Was This Close
	public static int telemetry_ffc;								// Free Fever Coins
	public static int telemetry_rs;								// Random Seed
	public static bool telemetry_fb = false;						// Has Live Image
	public static int telemetry_gf;								// Good Fever Count
	public static int telemetry_fbf;							// Umbrella Friend Seen in Map?
	public static bool telemetry_fbs;								// Has Sent Facebook Request
	public static bool telemetry_bbl;								// Sent Bonus Bucket Lama	
	/// <summary>
	/// This and the other bonus bucket values use -1 as their empty value. ResetGameplayFields
	/// restores -1, not 0, for them.
	/// </summary>
	public static int telemetry_bbsc = -1;								// Bonus Bucket Score	
	public static string telemetry_bbcf = string.Empty;							// Bonus Bucket Config Message	
	public static int telemetry_bbsri = -1;								// Bonus Bucket Star Rating
	public static float telemetry_bbsrq = -1f;							// Bonus Bucket Star Ration Quota
	public static string telemetry_fbid = string.Empty;							// Facebook ID	
	/// <summary>
	/// These location tags are plain uppercase strings. If one is passed through FilterString,
	/// underscores become spaces, so "POINT_OF_LOSS" would become "POINT OF LOSS".
	/// </summary>
	public const string LocationMap = "MAP";						// Error Type Indicating Reporting Game Became Inactive in Map
	public const string LocationPointOfLoss = "POINT_OF_LOSS";		// Error Type Indicating Reporting Game Became Inactive at Point of Loss
	public const string LocationPreSession = "PRE_SESSION";
	public const string LocationInSession = "IN_SESSION";
	public const string LocationRetry = "POST_LEVEL_DIALOG_RETRY";
	public const string LocationRestart = "RESTART_CONFIRMATION";
	public const string LocationMapNode = "MAP_NODE";
	public const string LocationLifeBank = "LIFEBANK";
	public const string LocationAutoStartup = "AUTO_STARTUP";
	public const string LocationFBDisconnectWarning = "WARNING_DIALOG_RECONNECT";
	public const string LocationHelpFriends = "HELP_FRIENDS";
	public const string LocationMessageCenter = "MESSAGE_CENTER";
	public const string LocationCoinStore = "COIN_STORE";
	public const string LocationEventIntroDialog = "EVENT_INTRO_DIALOG";
	public const string LocationChallenges = "CHALLENGES_DIALOG";
	public static string telemetry_fbcr = string.Empty;								// Content Type Related to Facebook Message
	public static string telemetry_rtyp = string.Empty;								// Inactivity Reporter Type
	public static string telemetry_rqid = string.Empty;
	public static string telemetry_rqrid = string.Empty;
	public static string telemetry_iaploc = string.Empty;
	/// <summary>
	/// Uses -1 as its empty value, and ResetGameplayFields restores that.
	/// </summary>
	public static int telemetry_iapcent = -1;							// Iap Centage
	public static string telemetry_sku = string.Empty;								// IAP SKU
	public static string telemetry_skuty = string.Empty;		     						// IAP SKU Type
	public static string telemetry_rloc = string.Empty;				
	public static string telemetry_eor = string.Empty;
	public static string telemetry_revt = string.Empty;
	public static string telemetry_rsvt = string.Empty;
	public static string telemetry_rslt = string.Empty;
	/// <summary>
	/// Used as the eventType by SendErrorData. Its value is sent as given.
	/// </summary>
	public const string ERROR_REPORTING_ID = "2655";				// error data ID

	/// <summary>
	/// The six challenge values are sent only in the ninth player-data batch. Only
	/// ResetChallengeFields clears them, so they survive ResetGameplayFields.
	/// </summary>
	public static int telemetry_chl1;								// Challenge User Param 1 for Events and Daily Challenges
	public static int telemetry_chl2;								// Challenge User Param 2 for Events and Daily Challenges
	public static int telemetry_chl3;								// Challenge User Param 3 for Events and Daily Challenges
	public static int telemetry_chl4;								// Challenge User Param 4 for Events and Daily Challenges
	public static int telemetry_chl5;								// Challenge User Param 5 for Events and Daily Challenges
	public static int telemetry_chl6;

	public const string telemetry_plat = "Android";

	public MetricsManager ()
	{
	}

	/*
     * Put the fields in PersistedDataManager that will not be changed during gameplay but telemetry wants
     */
	public static void SyncPersistedFields()
	{
		// The instance is used without a null check, so PersistedDataManager must be set up before
		// this is called.
		PersistedDataManager pdm = PersistedDataManager.instance;

		// The version is read only when both shared managers are available. Otherwise
		// telemetry_apv keeps whatever it held before.
		if( SharedManagers.GetSelf() != null &&
            SharedManagers.appInfoManager != null )
		{
			telemetry_apv = SharedManagers.appInfoManager.GetBundleVersion ();
		}
		// These values are re-read on every sync. Edits made to the static fields between syncs
		// are overwritten by the persisted values here.
		telemetry_pid = pdm.GetPlayerID ();
		telemetry_hm = pdm.GetIsMonetizer();
		telemetry_csc = pdm.GetTotalStars ();
		telemetry_mlp = pdm.GetMaxLevelPlayed ();
		telemetry_fbs = pdm.GetHasSentFBRequest ();
		telemetry_fbid = pdm.GetFBID ();
	}

	/*
     * Reset the telemetry that we want to reset to some value after a context change
     */
	public static void ResetGameplayFields()
	{
		// Only per-context values are cleared. Player ID, stars, last and max level, starting
		// tickets, live balance, linked levels, report ID, boost balances and challenge values are
		// not touched, so they carry across context changes.
		telemetry_sf = 0;
		telemetry_ss = 0;
		telemetry_fbp = 0;
		telemetry_fbb = 0;
		telemetry_cfw = 0;
		telemetry_gph = 0;
		telemetry_pph = 0;
		telemetry_sbc = 0;
		telemetry_cf = 0;
		telemetry_bls = 0;
		telemetry_afps = 0;
		telemetry_cfps = 0;
		telemetry_mu = string.Empty;
		telemetry_faw = false;
		telemetry_swtc = 0;
		telemetry_abti = string.Empty;
		telemetry_xyc = string.Empty;
		telemetry_ffc = 0;
		telemetry_scr = 0;
		telemetry_bbp = 0;
		telemetry_sob = 0;
		telemetry_rob = 0;
		telemetry_rbc = 0;
		telemetry_rs = 0;
		telemetry_gf = 0;

		// Bonus bucket state goes back to false, -1 or empty, matching the field initialisers, so
		// an unplayed bonus bucket reports -1 rather than 0.
		telemetry_bbl = false;
		telemetry_bbsc = -1;
		telemetry_bbcf = string.Empty;
		telemetry_bbsri = -1;
		telemetry_bbsrq = -1;

		// Report, request and purchase strings go back to empty, and the purchase percentage goes
		// back to -1, so values from one context are not sent with the next.
		telemetry_eor = string.Empty;
		telemetry_rloc = string.Empty;
		telemetry_revt = string.Empty;
		telemetry_rsvt = string.Empty;
		telemetry_rslt = string.Empty;
		telemetry_fbcr = string.Empty;
		telemetry_rtyp = string.Empty;
		telemetry_rqid = string.Empty;
		telemetry_rqrid = string.Empty;
		telemetry_iaploc = string.Empty;
		telemetry_iapcent	= -1;
		telemetry_sku = string.Empty;
		telemetry_skuty = string.Empty;
	}
	
	public static void ResetChallengeFields()
	{
		// Challenge values are reset separately from gameplay values, so the caller chooses when
		// challenge progress is cleared.
		telemetry_chl1 = 0;
		telemetry_chl2 = 0;
		telemetry_chl3 = 0;
		telemetry_chl4 = 0;
		telemetry_chl5 = 0;
		telemetry_chl6 = 0;
	}

    private static void LoadBoostInventoryBalance()
    {
        // Reads live counts from BoostManager for each boost type. SendPELBERIXPlayerData calls
        // this just before building the sixth batch.
        telemetry_gpb = BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraGreenPegs);
        telemetry_ppb = BoostManager.GetBoostInventoryCount (Boost.BoostType.ExtraPurplePegs);
        telemetry_smb = BoostManager.GetBoostInventoryCount (Boost.BoostType.SuperMaster);
        telemetry_tbb = BoostManager.GetBoostInventoryCount (Boost.BoostType.TimeBombExtender);
        telemetry_rfb = BoostManager.GetBoostInventoryCount (Boost.BoostType.RingOfFire);
        telemetry_ebb = BoostManager.GetBoostInventoryCount (Boost.BoostType.ExtraBalls);
        telemetry_sgb = BoostManager.GetBoostInventoryCount (Boost.BoostType.SuperGuide);
        telemetry_rbb = BoostManager.GetBoostInventoryCount (Boost.BoostType.RainbowBall);
        telemetry_enb = BoostManager.GetBoostInventoryCount (Boost.BoostType.EggNet);
        telemetry_pbb = BoostManager.GetBoostInventoryCount (Boost.BoostType.PyroBall);
    }

	public static void SendCopernicusGamePlayData()
    {
    }

	public static void SendCopernicusSocialData()
    {
	}

	public static void SendCopernicusECommData()
    {
	}

	/// <summary>
	/// Returns whole seconds since the Unix epoch as a decimal string, rounded down. For example,
	/// 90.7 seconds elapsed gives "90". Subtracting from DateTime.UtcNow ignores the epoch value's
	/// unset Kind, so the result is a UTC count.
	/// </summary>
	public static string GetUnixTimestamp()
	{
		DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		return Math.Floor((DateTime.UtcNow - unixEpoch).TotalSeconds).ToString();
	}

	/*
     * Messages sent for PDE "Player Data Export" 
     * Currently sent every context change 
     * Call SyncPersistedFields before every send
     * Call ResetGameplayFields before every send
     */
	public static void SendPELBERIXPlayerData()
	{
		// When tracking is disabled, the method returns before anything else, including the crack
		// and jail refresh, so no field changes.
		if(!NimbleBridge_Tracking.GetComponent().IsEnabled())
		{
			return;
		}

		// Re-check these telemetries since rooted/jailbroken users can disable/crack the app in-game
		telemetry_crack = NimbleBridge_ApplicationEnvironment.GetComponent().IsAppCracked();
		telemetry_jail = NimbleBridge_ApplicationEnvironment.GetComponent().IsDeviceJailbroken();

        // Used only by the eighth batch, for unlimited lives and the coin balance.
        PersistedDataManager pdm = PersistedDataManager.instance;

        // Send the first batch of important telemetry tags
        Dictionary<string,string> parameters = new Dictionary<string,string>();
        // Each batch has a fixed layout. eventType names the batch, and keyTypeNN/keyValueNN pairs
        // 01 to 10 hold the values as strings, with every keyType set to "15". The receiver
        // matches values by slot number, so moving a value to another slot changes what it is
        // reported as.
        parameters["eventType"] = "2595";
        parameters["keyType01"] = "15";
        parameters["keyValue01"] = telemetry_rid.ToString();
        parameters["keyType02"] = "15";
        parameters["keyValue02"] = telemetry_pid.ToString();
        parameters["keyType03"] = "15";
        parameters["keyValue03"] = telemetry_sf.ToString();
        parameters["keyType04"] = "15";
        parameters["keyValue04"] = telemetry_st.ToString();
        parameters["keyType05"] = "15";
        parameters["keyValue05"] = telemetry_csc.ToString();
        parameters["keyType06"] = "15";
        parameters["keyValue06"] = telemetry_scr.ToString();
        parameters["keyType07"] = "15";
        parameters["keyValue07"] = telemetry_lb.ToString();
        parameters["keyType08"] = "15";
        parameters["keyValue08"] = telemetry_cll.ToString();
        parameters["keyType09"] = "15";
        parameters["keyValue09"] = telemetry_fbp.ToString();
        parameters["keyType10"] = "15";
        parameters["keyValue10"] = telemetry_fbb.ToString();
        // Each batch is logged as its own event, so a disabled check is not repeated between
        // batches. All batches sent by one call share the same rid and pid.
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters);
        PDebug.Log("sending first block of player data to PELBERIX");
		
		// Send the second batch of important telemetry tags
        Dictionary<string, string> parameters2 = new Dictionary<string, string>();
        parameters2["eventType"] = "2596";
        parameters2["keyType01"] = "15";
        parameters2["keyValue01"] = telemetry_rid.ToString();
        parameters2["keyType02"] = "15";
        parameters2["keyValue02"] = telemetry_pid.ToString();
        parameters2["keyType03"] = "15";
        parameters2["keyValue03"] = telemetry_bls.ToString();
        parameters2["keyType04"] = "15";
        parameters2["keyValue04"] = telemetry_gph.ToString();
        parameters2["keyType05"] = "15";
        parameters2["keyValue05"] = telemetry_pph.ToString();
        parameters2["keyType06"] = "15";
        // Booleans are sent through bool.ToString, so they arrive as "True" or "False", not 1 or
        // 0.
        parameters2["keyValue06"] = telemetry_faw.ToString();
        parameters2["keyType07"] = "15";
        parameters2["keyValue07"] = telemetry_llp.ToString();
        parameters2["keyType08"] = "15";
        parameters2["keyValue08"] = telemetry_mlp.ToString();
        parameters2["keyType09"] = "15";
        parameters2["keyValue09"] = telemetry_bbp.ToString();
        parameters2["keyType10"] = "15";
        parameters2["keyValue10"] = telemetry_ss.ToString();
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters2);
        PDebug.Log("sending second block of player data to PELBERIX");
		
        // Send the third batch of important telemetry tags
        Dictionary<string,string> parameters3 = new Dictionary<string,string>();
        parameters3["eventType"] = "2597";
        parameters3["keyType01"] = "15";
        parameters3["keyValue01"] = telemetry_rid.ToString();
        parameters3["keyType02"] = "15";
        parameters3["keyValue02"] = telemetry_pid.ToString();
        parameters3["keyType03"] = "15";
        parameters3["keyValue03"] = telemetry_sob.ToString();
        parameters3["keyType04"] = "15";
        parameters3["keyValue04"] = telemetry_rob.ToString();
        parameters3["keyType05"] = "15";
        parameters3["keyValue05"] = telemetry_rbc.ToString();
        parameters3["keyType06"] = "15";
        // telemetry_afps is a float, so this slot can hold a fractional value, for example "29.5",
        // unlike the integer slots around it.
        parameters3["keyValue06"] = telemetry_afps.ToString();
        parameters3["keyType07"] = "15";
        parameters3["keyValue07"] = telemetry_cfps.ToString();
        parameters3["keyType08"] = "15";
        parameters3["keyValue08"] = telemetry_pph.ToString();
        parameters3["keyType09"] = "15";
        parameters3["keyValue09"] = telemetry_mu.ToString();
        parameters3["keyType10"] = "15";
        parameters3["keyValue10"] = telemetry_cf.ToString();    
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters3);
        PDebug.Log("sending third block of player data to PELBERIX");
		
        // Send the fourth batch of important telemetry tags
        Dictionary<string,string> parameters4 = new Dictionary<string,string>();
        parameters4["eventType"] = "2598";
        parameters4["keyType01"] = "15";
        parameters4["keyValue01"] = telemetry_rid.ToString();
        parameters4["keyType02"] = "15";
        parameters4["keyValue02"] = telemetry_pid.ToString();
        parameters4["keyType03"] = "15";
        parameters4["keyValue03"] = telemetry_cfw.ToString();
        parameters4["keyType04"] = "15";
        // The language is read live from Application.systemLanguage as an enum name, for example
        // "English". telemetry_lng is not sent.
        parameters4["keyValue04"] = Application.systemLanguage.ToString();
        parameters4["keyType05"] = "15";
        parameters4["keyValue05"] = telemetry_swtc.ToString();
        parameters4["keyType06"] = "15";
        parameters4["keyValue06"] = telemetry_abti.ToString();
        parameters4["keyType07"] = "15";
        parameters4["keyValue07"] = telemetry_xyc.ToString();
        parameters4["keyType08"] = "15";
        parameters4["keyValue08"] = telemetry_ffc.ToString();
        parameters4["keyType09"] = "15";
        parameters4["keyValue09"] = telemetry_rs.ToString();
        parameters4["keyType10"] = "15";
        parameters4["keyValue10"] = telemetry_mig.ToString();
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters4);
        PDebug.Log("sending fourth block of player data to PELBERIX");
		
        // Send the fifth batch of important telemetry tags
        Dictionary<string,string> parameters5 = new Dictionary<string,string>();
        parameters5["eventType"] = "2599";
        parameters5["keyType01"] = "15";
        parameters5["keyValue01"] = telemetry_rid.ToString();
        parameters5["keyType02"] = "15";
        parameters5["keyValue02"] = telemetry_pid.ToString();
        parameters5["keyType03"] = "15";
        // telemetry_fb, telemetry_fbs, telemetry_crack and telemetry_jail are booleans and arrive
        // as "True" or "False". telemetry_ldn is sent as is.
        parameters5["keyValue03"] = telemetry_fb.ToString();
        parameters5["keyType04"] = "15";
        parameters5["keyValue04"] = telemetry_gf.ToString();
        parameters5["keyType05"] = "15";
        parameters5["keyValue05"] = telemetry_fbf.ToString();
        parameters5["keyType06"] = "15";
        parameters5["keyValue06"] = telemetry_fbs.ToString();
        parameters5["keyType07"] = "15";
        parameters5["keyValue07"] = telemetry_ldn.ToString();
        parameters5["keyType08"] = "15";
        parameters5["keyValue08"] = telemetry_crack.ToString();
        parameters5["keyType09"] = "15";
        parameters5["keyValue09"] = telemetry_jail.ToString();
        parameters5["keyType10"] = "15";
        parameters5["keyValue10"] = telemetry_sbc.ToString();
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters5);
        PDebug.Log("sending fifth block of player data to PELBERIX");
		
        // Send the sixth batch of important telemetry tags
        Dictionary<string,string> parameters6 = new Dictionary<string,string>();
        // The boost balances are loaded here, before any sixth-batch slot is filled. The eighth
        // batch also reads telemetry_enb and telemetry_pbb, so it relies on this load having run
        // first.
        LoadBoostInventoryBalance ();
        parameters6["eventType"] = "2600";
        parameters6["keyType01"] = "15";
        parameters6["keyValue01"] = telemetry_rid.ToString();
        parameters6["keyType02"] = "15";
        parameters6["keyValue02"] = telemetry_pid.ToString();
        parameters6["keyType03"] = "15";
        parameters6["keyValue03"] = telemetry_gpb.ToString();
        parameters6["keyType04"] = "15";
        parameters6["keyValue04"] = telemetry_ppb.ToString();
        parameters6["keyType05"] = "15";
        parameters6["keyValue05"] = telemetry_smb.ToString();
        parameters6["keyType06"] = "15";
        parameters6["keyValue06"] = telemetry_tbb.ToString();
        parameters6["keyType07"] = "15";
        parameters6["keyValue07"] = telemetry_rfb.ToString();
        parameters6["keyType08"] = "15";
        parameters6["keyValue08"] = telemetry_ebb.ToString();
        parameters6["keyType09"] = "15";
        parameters6["keyValue09"] = telemetry_sgb.ToString();
        parameters6["keyType10"] = "15";
        parameters6["keyValue10"] = telemetry_rbb.ToString();
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters6);
        PDebug.Log("sending sixth block of player data to PELBERIX");

        // The seventh batch is sent only when Managers is initialised, the curated randomness
        // manager exists and refillPegs is true. Because of this condition, keyValue03 is always
        // "True" when the batch is sent. Otherwise, eventType 2601 is skipped for this call.
        if (Managers.InstanceInitialized() && Managers.curatedRandomnessManager != null && Managers.curatedRandomnessManager.refillPegs)
        {
            // Send the seventh batch of important telemetry tags
            Dictionary<string,string> parameters7 = new Dictionary<string,string>();
            parameters7["eventType"] = "2601";
            parameters7["keyType01"] = "15";
            parameters7["keyValue01"] = telemetry_rid.ToString();
            parameters7["keyType02"] = "15";
            parameters7["keyValue02"] = telemetry_pid.ToString();
            parameters7["keyType03"] = "15";
            parameters7["keyValue03"] = Managers.curatedRandomnessManager.refillPegs.ToString();
            parameters7["keyType04"] = "15";
            parameters7["keyValue04"] = Managers.curatedRandomnessManager.shufflePegsEveryShot.ToString();
            parameters7["keyType05"] = "15";
            parameters7["keyValue05"] = Managers.curatedRandomnessManager.reserveRedPegs.ToString();
            // This batch fills only five slots, so keyType/keyValue 06 to 10 are absent.
            NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters7);
            PDebug.Log("sending seventh block of player data to PELBERIX");
        }

		// Send the eighth batch of important telemetry tags
        Dictionary<string,string> parameters8 = new Dictionary<string,string>();
        parameters8["eventType"] = "2602";
        parameters8["keyType01"] = "15";
        parameters8["keyValue01"] = telemetry_rid.ToString();
        parameters8["keyType02"] = "15";
        parameters8["keyValue02"] = telemetry_pid.ToString();
        parameters8["keyType03"] = "15";
        parameters8["keyValue03"] = telemetry_enb.ToString();
        parameters8["keyType04"] = "15";
        parameters8["keyValue04"] = telemetry_pbb.ToString();
        parameters8["keyType05"] = "15";
        // Read straight from persisted data at send time, not from a telemetry field.
        parameters8["keyValue05"] = pdm.GetUnlimitedLivesActive().ToString();
        parameters8["keyType06"] = "15";
        // The coin balance is sent only when the transaction decider prefers coins. Otherwise the
        // slot holds "-1".
        parameters8["keyValue06"] = SharedManagers.transactionDecider.PreferCoins() 
            ? pdm.GetCoinBalance().ToString() : "-1";
        parameters8["keyType07"] = "15";
        // Device model, graphics device, vendor and processor are read live from Unity's
        // SystemInfo on every send. No field holds them.
        parameters8["keyValue07"] = SystemInfo.deviceModel;
        parameters8["keyType08"] = "15";
        parameters8["keyValue08"] = SystemInfo.graphicsDeviceName;
        parameters8["keyType09"] = "15";
        parameters8["keyValue09"] = SystemInfo.graphicsDeviceVendor;
        parameters8["keyType10"] = "15";
        parameters8["keyValue10"] = SystemInfo.processorType;
        NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters8);
        PDebug.Log("sending eighth block of player data to PELBERIX");

        // Send the ninth batch of important telemetry tags
        Dictionary<string,string> parameters9 = new Dictionary<string,string>();
        parameters9["eventType"] = "2603";
        parameters9["keyType01"] = "15";
        parameters9["keyValue01"] = telemetry_rid.ToString();
        parameters9["keyType02"] = "15";
        parameters9["keyValue02"] = telemetry_pid.ToString();
        parameters9["keyType03"] = "15";
        // Whether the current level is an event level is read live from the event manager and sent
        // as "True" or "False".
        parameters9["keyValue03"] = SharedManagers.eventManager.IsCurrentLevelAnEventLevel().ToString();
        parameters9["keyType04"] = "15";
        parameters9["keyValue04"] = telemetry_chl1.ToString();
        parameters9["keyType05"] = "15";
        parameters9["keyValue05"] = telemetry_chl2.ToString();
        parameters9["keyType06"] = "15";
        parameters9["keyValue06"] = telemetry_chl3.ToString();
        parameters9["keyType07"] = "15";
        parameters9["keyValue07"] = telemetry_chl4.ToString();
        parameters9["keyType08"] = "15";
        parameters9["keyValue08"] = telemetry_chl5.ToString();
        parameters9["keyType09"] = "15";
        parameters9["keyValue09"] = telemetry_chl6.ToString();
		// This batch fills only nine slots, so keyType10 and keyValue10 are absent.
		NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM", parameters9);
		PDebug.Log ("sending ninth block of player data to PELBERIX");
    }

	/*
	 * Call SyncPersistedFields before every send
     * Call ResetGameplayFields before every send
     */
	public static void SendPELBERIXCustomEvents( string customEventID, 
		                                     string kv04,
		                                     string kv05 = "",
		                                     string kv06 = "",
		                                     string kv07 = "",
		                                     string kv08 = "",
		                                     string kv09 = "",
		                                     bool sendMetaTelemetry = false)
	{
		// Same enabled check as SendPELBERIXPlayerData. When tracking is disabled, nothing is sent
		// and the meta send below is skipped too.
		if(!NimbleBridge_Tracking.GetComponent().IsEnabled())
		{
			return;
		}

		// Send the important tags that may have updated after context change
		Dictionary<string, string> parameters1 = new Dictionary<string, string>();
		// The caller's ID becomes the eventType. Slots 04 to 09 carry the caller's values, and
		// unset optional values are sent as empty strings.
		parameters1["eventType"] = customEventID;
		parameters1["keyType01"] = "15";
		parameters1["keyValue01"] = telemetry_rid.ToString();
		parameters1["keyType02"] = "15";
		parameters1["keyValue02"] = telemetry_pid.ToString();
		parameters1["keyType03"] = "15";
		parameters1["keyValue03"] = telemetry_llp.ToString();
		parameters1["keyType04"] = "15";
		// Caller values are sent exactly as given. Nothing here passes them through FilterString.
		parameters1["keyValue04"] = kv04;
		parameters1["keyType05"] = "15";
		parameters1["keyValue05"] = kv05;
		parameters1["keyType06"] = "15";
		parameters1["keyValue06"] = kv06;
		parameters1["keyType07"] = "15";
		parameters1["keyValue07"] = kv07;
		parameters1["keyType08"] = "15";
		parameters1["keyValue08"] = kv08;
		parameters1["keyType09"] = "15";
		parameters1["keyValue09"] = kv09;
        parameters1["keyType10"] = "15";
        // The last slot always holds the send time from GetUnixTimestamp, in whole seconds.
        parameters1["keyValue10"] = GetUnixTimestamp();
		NimbleBridge_Tracking.GetComponent ().LogEvent ("SYNERGYTRACKING::CUSTOM", parameters1);
		PDebug.Log ("sending custom event telemetry to PELBERIX");

		// Send the normal set of common tags that might've updated after context change
		if(sendMetaTelemetry)
		{
			SendPELBERIXPlayerData();
		}

		// This log line is written whether or not the player data was sent.
		PDebug.Log("sending player data to PELBERIX in custom event " + customEventID);
	}

	public static string FilterString(string str)
	{
		// Allows only ASCII letters, digits, space and hyphen. The hyphen is literal because it is
		// the last character in the class. Every other character is replaced by a space.
		Regex rgx = new Regex ("[^a-zA-Z0-9 -]");

		// str must be non-null, since Replace is called on it directly. For example,
		// "Oops!\nbad_id" becomes "Oops! bad_id" here, then "Oops  bad id" after the regex. Each
		// removed character becomes a space, so the length stays the same.
		string replaced = str.Replace ("\n", " ");
		//cut off the stuff that makes PELBERIX mad -- problems cause parsing to break.
		replaced = rgx.Replace (replaced, " ");

		return replaced;
	}
	
	
	/// <summary>
	/// errorType goes into slot 04 and details0 to details4 into slots 05 to 09 of a custom event
	/// whose eventType is ERROR_REPORTING_ID. sendMetaTelemetry is always false, so an error report
	/// never triggers a player-data dump.
	/// </summary>
	public static void SendErrorData(string errorType, 
		                             string details0 = "", 
			                         string details1 = "", 
			                         string details2 = "", 
			                         string details3 = "", 
			                         string details4 = "")
	{
		SendPELBERIXCustomEvents(ERROR_REPORTING_ID, 
            errorType, details0, details1, details2, details3, details4, false);
	}
}
