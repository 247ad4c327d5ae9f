using System.Collections.Generic;

/// <summary>
/// An object whose tunables can be changed by the A/B tests that ABTestManager receives.
/// </summary>
public interface ABTestable {
	/// <summary>The resource whose variables apply to this object; null follows the current level's.</summary>
	string GetABTestResourceID();

	void ApplyABTestVariables(Dictionary<string, string> variables);
}
