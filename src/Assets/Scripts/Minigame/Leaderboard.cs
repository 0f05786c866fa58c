/*
 * Every updateInterval seconds, gathers all SpaceshipControllers in the scene, orders them by
 * score, or by moons collected when ranked, and writes the top entries into the leaderboard Text
 * rows, hiding unused rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour {
    public float updateInterval = 0.5f;
    public Text[] leaderboardItems;
    public bool isRanked;

    float t = 0;

    void Start () {
        RefreshLeaderboard();
    }

    void Update () {
        if (t < updateInterval) {
            t += Time.deltaTime;
            return;
        }
        RefreshLeaderboard();
        t = 0;
    }

    public void RefreshLeaderboard () {
        SpaceshipController[] players = FindObjectsOfType<SpaceshipController>();

        // sort
        for (int j = 0; j <= players.Length - 2; j++) {
            for (int i = 0; i <= players.Length - 2; i++) {
                if ((isRanked ? players[i].moonsCollected : players[i].Scores) > (isRanked ? players[i + 1].moonsCollected : players[i + 1].Scores)) {
                    SpaceshipController temp = players[i + 1];
                    players[i + 1] = players[i];
                    players[i] = temp;
                }
            }
        }

        for (int i = 0; i < leaderboardItems.Length; i++) {
            if (i < players.Length) {
                // Row 0 takes the last player, so with 5 players row 0 shows index 4.
                int playerIndex = players.Length - i - 1;
                SpaceshipController player = players[playerIndex];
                leaderboardItems[i].gameObject.SetActive(true);
                leaderboardItems[i].text = (i + 1).ToString() + ". " + player.pname;

                if (!isRanked) {
                    leaderboardItems[i].transform.GetChild(0).GetComponent<Text>().text = player.Scores.ToString();
                } else {
                    // Ranked rows show progress toward 30 moons: 12 moons gives 40.0 %, and
                    // anything above 30 caps at 100.0 %.
                    leaderboardItems[i].transform.GetChild(0).GetComponent<Text>().text = ((Mathf.Clamp(player.moonsCollected, 0, 30) / 30f) * 100).ToString("n1") + " %";
                }
            } else {
                leaderboardItems[i].gameObject.SetActive(false);
            }
        }
    }
}
