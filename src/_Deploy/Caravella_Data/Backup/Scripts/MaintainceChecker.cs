/*
 * Polls get_server_status.php at start and then every checkInterval seconds. Whenever the reply
 * text is anything other than 200, it sends the player to the Maintaince scene through
 * LoadingScreen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaintainceChecker : MonoBehaviour
{
	public static MaintainceChecker instance;

	public int checkInterval = 10;
	float t;
    void Start()
    {
		instance = this;
        CheckMaintainceStatus();
    }

    void Update()
    {
		// With checkInterval 10, about ten seconds of frame time pass between requests. The timer
		// is reset before the next request starts.
		if (t < checkInterval)
		{
			t += Time.deltaTime;
			return;
		}
		t = 0;
		CheckMaintainceStatus();
    }

	public void CheckMaintainceStatus()
	{
		StartCoroutine(checkMaintaince());
	}

	IEnumerator checkMaintaince()
	{
		WWW req = new WWW(DBmanager.phpRoot + "get_server_status.php");

		yield return req;

		if(req.text != "200")
		{
			Debug.LogError("Servers are not ready. Gotta wait");
			LoadingScreen.instance.LoadLevel("Maintaince");
		}
		req.Dispose();
	}
}
