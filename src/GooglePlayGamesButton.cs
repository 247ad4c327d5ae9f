/*
 * Login/logout toggle: UpdateButton records the authenticated state and shows the matching text,
 * and a press runs LoginAction or LogoutAction according to that state.
 */
using UnityEngine;

public class GooglePlayGamesButton : MonoBehaviour
{
	[SerializeField]
	private GameObject googlePlayLogoutText;

	[SerializeField]
	private GameObject googlePlayLoginText;

	private bool isAuthenticated;

	/// <summary>
	/// Both actions default to empty lambdas, so a press does nothing until they are assigned.
	/// </summary>
	public System.Action LoginAction = () => { };
	public System.Action LogoutAction = () => { };

	public void UpdateButton (bool isAuthenticated)
	{
		this.isAuthenticated = isAuthenticated;
		googlePlayLogoutText.SetActive(isAuthenticated);
		googlePlayLoginText.SetActive(!isAuthenticated);
	}

	public void OnButtonRelease()
	{
		if (!isAuthenticated)
		{
			LoginAction();
		}
		else
		{
			LogoutAction();
		}
	}
}
