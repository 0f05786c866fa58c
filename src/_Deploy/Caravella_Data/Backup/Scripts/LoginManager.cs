/*
 * Handles the login and registration screen. Both buttons check lengths locally, then a coroutine
 * posts name and password with WWW to PHP scripts under DBmanager.phpRoot, and the button stays
 * disabled until the reply arrives. A successful login fills DBmanager from the tab-separated
 * reply and loads scene 1. A successful registration saves the credentials, adds the default
 * building and loads scene 1. Credentials found in PlayerPrefs trigger an automatic login from
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoginManager : MonoBehaviour
{
	public TMP_InputField login_username;
	public TMP_InputField login_password;
	public Toggle rememberMe;
	public Button loginBtn;

	public TMP_InputField reg_username;
	public TMP_InputField reg_password;
	public Button regBtn;

	public BuildingData defaultBuilding;

	void Start()
	{
		loginBtn.onClick.AddListener(OnLoginClicked);
		regBtn.onClick.AddListener(OnRegisterClicked);

		if (PlayerPrefs.HasKey("username") && PlayerPrefs.HasKey("password"))
		{
			login_username.text = PlayerPrefs.GetString("username");
			login_password.text = PlayerPrefs.GetString("password");

			// Auto-login goes through the same length checks as a manual click.
			OnLoginClicked();
		}
	}

	void Update()
	{

	}

	public void OnLoginClicked()
	{
		// Usernames need at least 2 characters and passwords at least 5, so a 1-character name or
		// a 4-character password is rejected before any request.
		if (login_username.text.Length < 2)
		{
			MessageDialog.instance.ShowDialog("Invalid!", "The username you entered is invalid");
			return;
		}
		if (login_password.text.Length < 5)
		{
			MessageDialog.instance.ShowDialog("Invalid!", "The password you entered is invalid");
			return;
		}

		StartCoroutine(LoginPlayer());
	}
	public void OnRegisterClicked()
	{
		if(reg_username.text.Length < 2)
		{
			MessageDialog.instance.ShowDialog("Couldn't Register", "Please use a valid Username (should be more than 2 characters)");
			return;
		}
		if (reg_password.text.Length < 5)
		{
			MessageDialog.instance.ShowDialog("Couldn't Register", "Please use a Strong password (should be more than 5 characters)");
			return;
		}
		Debug.Log("Clicked register");
		StartCoroutine(Register());
	}

	IEnumerator LoginPlayer()
	{
		loginBtn.interactable = false;

		WWWForm form = new WWWForm();
		form.AddField("name", login_username.text);
		form.AddField("password", login_password.text);

		WWW w = new WWW(DBmanager.phpRoot + "login.php", form);
		yield return w;
		Debug.Log(w.text);

		// Success means the reply starts with the character 0. Anything else, including an empty
		// reply, is treated as error text and shown to the player.
		if (w.text.Length > 0 && w.text[0] == '0')
		{
			// Credentials are stored only when Remember Me is on, which lets Start log in
			// automatically next time.
			if (rememberMe.isOn)
			{
				PlayerPrefs.SetString("username", login_username.text);
				PlayerPrefs.SetString("password", login_password.text);
				PlayerPrefs.Save();
			}

			//Initialize DBManager
			DBmanager.username = login_username.text;
			// The reply is split on tabs for each field, read here from last to first. Field 0 is
			// the status. Fields 1 to 14 hold coins, gems, metal, trophies, building states, xp,
			// pass collection, inventory, skins, most time, then the double, triple, quad and
			// penta kill counts. int.Parse throws if a numeric field is missing or not a number.
			DBmanager.SetPentaKills(int.Parse(w.text.Split('\t')[14]), true);
			DBmanager.SetQuadKills(int.Parse(w.text.Split('\t')[13]), true);
			DBmanager.SetTripleKills(int.Parse(w.text.Split('\t')[12]), true);
			DBmanager.SetDoubleKills(int.Parse(w.text.Split('\t')[11]), true);
			DBmanager.SetMostTime(int.Parse(w.text.Split('\t')[10]), true);
			DBmanager.SetPurchasedSkins(w.text.Split('\t')[9]);
			DBmanager.GetInventoryFromServer(w.text.Split('\t')[8]);
			DBmanager.SetExpPassCollected(w.text.Split('\t')[7], false);
			DBmanager.SetXp(int.Parse(w.text.Split('\t')[6]), true);
			DBmanager.GetBuildingStates(w.text.Split('\t')[5]);
			DBmanager.SetTrophies(int.Parse(w.text.Split('\t')[4]), true);
			DBmanager.SetMetal(int.Parse(w.text.Split('\t')[3]), true);
			DBmanager.SetGems(int.Parse(w.text.Split('\t')[2]), true);
			DBmanager.SetCoins(int.Parse(w.text.Split('\t')[1]), true);

			Debug.Log("XP : " + DBmanager.Xp);

			// Scene 1 is loaded only after every field is stored, so code reading DBmanager there
			// sees this player's values.
			SceneManager.LoadScene(1);
		}
		else
		{
			Debug.Log("User Login failed. Error #" + w.text);
			MessageDialog.instance.ShowDialog("Error!","Sorry, We couldn't log you in,\n Error: "+w.text);
		}
		// Reached on success and on failure alike, so a failed attempt can be retried.
		loginBtn.interactable = true;
	}

	IEnumerator Register()
    {
		regBtn.interactable = false;
		WWWForm form = new WWWForm();
		form.AddField("name", reg_username.text);
		form.AddField("password", reg_password.text);

		Debug.Log("Registering");
		WWW www = new WWW(DBmanager.phpRoot + "register.php", form);
		yield return www;

		// Unlike login, registration needs the reply to be exactly 0.
		if(www.text == "0")
		{
			Debug.Log("User Registered succesfully");
			// After registering, the credentials are saved whatever the Remember Me toggle says,
			// so the next Start logs in automatically.
			PlayerPrefs.SetString("username", reg_username.text);
			PlayerPrefs.SetString("password", reg_password.text);
			PlayerPrefs.Save();

			DBmanager.username = reg_username.text;
			// A new account starts with defaultBuilding added through DBmanager.
			DBmanager.AddBuilding(defaultBuilding);
			SceneManager.LoadScene(1);
		}
		else
		{
			Debug.Log("User creation failed " + www.text);
			MessageDialog.instance.ShowDialog("Error!", "Sorry, We couldn't Register you,\n Error: " + www.text);
		}

		regBtn.interactable = true;
	}



}
