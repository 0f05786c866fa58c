/*
 * Each call to Show rebuilds the leaderboard rows from DBmanager.GetLeaderboard and then reveals
 * the panel.
 */
using UnityEngine;

public class GlobalLeaderboard : MonoBehaviour
{
	public Transform leaderboardItemsParent;
	public LeaderboardItem template;
	public async void Show()
	{
		var list = await DBmanager.GetLeaderboard();
		// The template is active while cloning so every copy starts active, and is hidden again
		// afterwards so only the clones show.
		template.gameObject.SetActive(true);
		for (int i = 0; i < leaderboardItemsParent.childCount; i++)
		{
			// Every child except the template is destroyed, which clears rows left from the
			// previous Show.
			if (leaderboardItemsParent.GetChild(i) == template.transform)
				continue;
			Destroy(leaderboardItemsParent.GetChild(i).gameObject);
		}
		for (int i = 0; i < list.Count; i++)
		{
			GameObject go = Instantiate(template.gameObject, leaderboardItemsParent);
			go.GetComponent<LeaderboardItem>().Set(list[i]);
		}
		template.gameObject.SetActive(false);

		gameObject.SetActive(true);
	}
}
