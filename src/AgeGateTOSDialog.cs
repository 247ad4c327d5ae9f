/*
 * Shows an age gate and terms dialog and stores its result in the registry. Accepting writes the
 * slider age under one key, and the static helpers read that key back, parse it and compare it
 * with a minimum age. The parsed age is cached in a static field, and accepting clears that cache.
 * A second key records the last gate type shown, so ShouldShow can ask again when the type
 * changes. On start, the localized terms text is chosen by country and rewritten into numbered
 * link markup, which OnLinkAreaClicked maps to the three URL formats.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class AgeGateTOSDialog : MonoBehaviour {
	public enum AgeGateRequirement { None = 0, COPPAOnly, ToSOnly, COPPAandToS }

	const string AgeGateRegistryKey = "AgeGateFlag";
	const string AgeGateTypeRegistryKey = "AgeGateType";
	public bool hasAgeSlider;
	public UISlider slider;
	public UILabel value;
	public UIButton acceptBtn;
	public UILabel tosTextLabel;

	// Cache age-verified state based on registry value
	static bool? ageVerified = null;
	static int? age = null;

	/// <summary>
	/// Invoked once, on accept, just before the dialog destroys itself.
	/// </summary>
	public Action AcceptanceCallBack;

	/// <summary>
	/// The result comes from the registry value, which overwrites the cached age in every branch.
	/// An empty or unparsable value becomes -1 and fails any non-negative minimum. For example, a
	/// stored "13" with a minimum of 13 returns true and refreshes the cached age.
	/// </summary>
	public static bool GetUserFBAllowed()
	{
		int age = -1;
		if(AgeGateTOSDialog.age != null)
		{
			age = AgeGateTOSDialog.age.Value;
		}

		string ageString = Platform.ReadDataFromRegistry(AgeGateRegistryKey, string.Empty);
		
		if(string.IsNullOrEmpty(ageString))
		{
			age = -1;
		}
		else
		{
			int readAge;
			bool readResult = Int32.TryParse(ageString, out readAge);
			
			if(readResult)
			{
				AgeGateTOSDialog.age = readAge;
				age = readAge;
			}
			else
			{
				age = -1;
			}
		}

		if(age >= SharedManagers.GetSelf().GetMinAge()) return true;

		return false;
	}

	/// <summary>
	/// Returns the cached age when set. Otherwise it parses the registry value and caches it. An
	/// empty or non-integer value returns -1 without caching, so the next call reads the registry
	/// again.
	/// </summary>
	public static int GetUserAge()
	{
		if(AgeGateTOSDialog.age != null)
		{
			return AgeGateTOSDialog.age.Value;
		}

		string ageString = Platform.ReadDataFromRegistry(AgeGateRegistryKey, string.Empty);
		
		if(string.IsNullOrEmpty(ageString))
		{
			return -1;
		}
		
		int readAge;
		bool readResult = Int32.TryParse(ageString, out readAge);

		if(readResult)
		{
			AgeGateTOSDialog.age = readAge;
			return readAge;
		}
		else
		{
			return -1;
		}
	}

	/// <summary>
	/// True when no gate type is recorded or the recorded one differs; for example, with "1"
	/// recorded, ShouldShow(2) returns true. RecordAgeGate writes the value compared here.
	/// </summary>
	public static bool ShouldShow(int type)
	{
		string gateType = Platform.ReadDataFromRegistry(AgeGateTypeRegistryKey, string.Empty);
		return string.IsNullOrEmpty(gateType) || gateType != type.ToString();
	}
	
	public static void RecordAgeGate(int type)
	{
		Platform.WriteDataToRegistry(AgeGateTypeRegistryKey, type.ToString());
	}

	/// <summary>
	/// Reads the registry on every call and ignores the cached age. A stored "12" with minAge 13
	/// returns false, and ageVerified is set to the same result.
	/// </summary>
	public static bool IsUserAgeVerified(int minAge)
	{
		string ageString = Platform.ReadDataFromRegistry(AgeGateRegistryKey, string.Empty);

		if(string.IsNullOrEmpty(ageString))
		{
			ageVerified = false;
			return false;
		}

		int age;
		bool parseSuccessful = Int32.TryParse(ageString, out age);

		if(parseSuccessful)
		{
			if(age < minAge)
			{
				ageVerified = false;
				return false;
			}
			else
			{
				ageVerified = true;
				return true;
			}
		}
		else
		{
			ageVerified = false;
			return false;
		}
	}

	// Use this for initialization
	public void Start() {
		// With a slider the age starts at zero, so accept stays disabled until
		// OnSliderValueChanged sees a positive age; without a slider the button is usable at once.
		if(hasAgeSlider){
			slider.value = 0.0f;
			value.text = "0";
			acceptBtn.isEnabled = false;
		}else{
			acceptBtn.isEnabled = true;
		}

		// Set up legal text/hyperlinks
		if(tosTextLabel != null)
		{
			LocalizationManager localMan = SharedManagers.localizationManager;
			string tosTextID = IsEU() ? "TOSTextEUID" : "TOSTextROWID";
			string tosText = localMan.GetLocalizedString(tosTextID);

			// Each literal [0077FF] tag gets a [url=N] prefix. Walking the matches backwards keeps
			// the lower indexes valid after each insert, and the Nth tag from the start gets N.
			var matches = Regex.Matches(tosText, @"[[]0077FF[]]");
			for(int i = matches.Count - 1; i > -1; i--)
			{
				tosText = tosText.Insert(matches[i].Index, "[url=" + i + "]");
			}

			// Each three-character [-] tag gets [/url] right after it, so "[0077FF]Terms[-]"
			// becomes "[url=0][0077FF]Terms[-][/url]".
			matches = Regex.Matches(tosText, @"[[]-[]]");
			for(int i = matches.Count - 1; i > -1; i--)
			{
				tosText = tosText.Insert(matches[i].Index + 3, "[/url]");
			}
			
			tosTextLabel.text = tosText;
		}

		string acceptBtnText = SharedManagers.localizationManager.GetLocalizedString(IsEU() ? "AgeGateAcceptBtnEUID" : "AgeGateAcceptBtnROWID");
		acceptBtn.GetComponentInChildren<UILabel>().text = acceptBtnText;
	}
	/// <summary>
	/// Turns the slider value into a whole age by multiplying by 100 and flooring, so 0.137 becomes
	/// 13. Accept is enabled only when the result is above zero.
	/// </summary>
	public void OnSliderValueChanged(){
		float ageRating = slider.value;
		ageRating = Mathf.Floor(ageRating*100);
		value.text = ageRating.ToString();
		acceptBtn.isEnabled = true;

		if(ageRating <= 0 ){
			acceptBtn.isEnabled = false;
		}else{
			acceptBtn.isEnabled = true;
		}
	}

	public const string UserAgreement = "http://tos.example/legalapp/WEBTERMS/US/{0}/PC/";
	public const string PrivacyPolicyURL = "http://tos.example/legalapp/WEBPRIVACY/US/{0}/PC/";
	public const string EndUserLicenseAgreementURL = "http://tos.example/legalapp/mobileeula/US/{0}/GM/";

	public void OnAcceptButtonClicked() {
		if(hasAgeSlider){
			// Stores the label text, which is the floored age, so the registry holds the same
			// whole number the player saw.
			Platform.WriteDataToRegistry(AgeGateRegistryKey, value.text);
		}

		// Reset cached state
		ageVerified = null;
		age = null;

		AcceptanceCallBack?.Invoke();
		Destroy(gameObject);
	}

	public void OnLinkAreaClicked()
	{
		// The link id is the N from the [url=N] markup inserted in Start: "0", "1" and "2" open
		// the user agreement, privacy and EULA formats, and any other id does nothing.
		string link = tosTextLabel.GetUrlAtPosition(UICamera.lastHit.point);
		if(link == "0"){
			Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(UserAgreement));
		}else if(link == "1"){
			Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(PrivacyPolicyURL));
		}else if(link == "2"){
			Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(EndUserLicenseAgreementURL));
		}
	}

	/// <summary>
	/// True when the shared country short code equals one of the listed two-letter codes; Start
	/// uses this to pick the EU or rest-of-world strings.
	/// </summary>
	public bool IsEU()
	{
		string countryCode = SharedManagers.GetSelf().GetCountryShortCode();
		return countryCode == "AT" ||
			countryCode == "BE" ||
			countryCode == "BG" ||
			countryCode == "HR" ||
			countryCode == "CY" ||
			countryCode == "CZ" ||
			countryCode == "DK" ||
			countryCode == "EE" ||
			countryCode == "FR" ||
			countryCode == "FI" ||
			countryCode == "DE" ||
			countryCode == "GR" ||
			countryCode == "HU" ||
			countryCode == "IE" ||
			countryCode == "IT" ||
			countryCode == "LV" ||
			countryCode == "LT" ||
			countryCode == "LU" ||
			countryCode == "MT" ||
			countryCode == "NL" ||
			countryCode == "PL" ||
			countryCode == "PT" ||
			countryCode == "RO" ||
			countryCode == "SK" ||
			countryCode == "SI" ||
			countryCode == "ES" ||
			countryCode == "SE" ||
			countryCode == "GB" ||
			countryCode == "NO" ||
			countryCode == "CH";
	}
}
