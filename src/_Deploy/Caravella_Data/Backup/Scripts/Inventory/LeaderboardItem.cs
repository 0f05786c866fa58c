/*
 * Fills one leaderboard row from a LeaderboardUserData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
	public TMP_Text positionTxt;
	public Image img_place;
	public Sprite[] specialPlaces;
	public TMP_Text usernameTxt;
	public TMP_Text trophiesTxt;

	public void Set(LeaderboardUserData data)
    {
		positionTxt.text = data.position.ToString();
		// Positions 1 through specialPlaces.Length get a place sprite, with position 1 using
		// specialPlaces[0]. With three sprites, position 4 and beyond hide the image.
		if (data.position > specialPlaces.Length)
			img_place.enabled = false;
		else
		{
			img_place.enabled = true;
			img_place.sprite = specialPlaces[data.position - 1];
        }

			usernameTxt.text = data.username;
		trophiesTxt.text = data.trophies.ToString();

	}
}
