/*
 * A loading overlay that stays across scene loads and is reached through the static instance.
 * LoadLevel fades the CanvasGroup in and waits until RegionManager.selectedServer is set. It then
 * loads the scene asynchronously while showing progress, and fades out. Because the object is kept
 * with DontDestroyOnLoad, the same overlay covers the switch and fades away in the new scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
	public static LoadingScreen instance;
	CanvasGroup canvasGroup;
	public Slider loadingProgress;
	public TMP_Text loadingProgressTxt;

	private void Awake()
	{
		instance = this;
	}
	private void Start()
	{
		DontDestroyOnLoad(gameObject);
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public void LoadLevel(string levelName)
	{
		StartCoroutine(loadLevel(levelName));
	}
	IEnumerator loadLevel(string levelName)
	{
		canvasGroup.alpha = 0;
		canvasGroup.blocksRaycasts = true;

		SetProgress(0);
		// Alpha rises by 0.03 per fixed step, so a full fade-in takes 34 steps.
		while (canvasGroup.alpha < 1)
		{
			canvasGroup.alpha += 0.03f;
			yield return new WaitForFixedUpdate();
		}

		// Scene loading waits until a server is selected, and the label reads Preparing, rechecked
		// every half second.
		while (RegionManager.selectedServer == null)
		{
			loadingProgressTxt.text = "Preparing";
			yield return new WaitForSeconds(0.5f);
		}

		AsyncOperation operation = SceneManager.LoadSceneAsync(levelName);

		while (!operation.isDone)
		{
			SetProgress(operation.progress);

			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		// Input is released before the fade-out so the new scene can be used while the overlay
		// disappears.
		canvasGroup.blocksRaycasts = false;
		while (canvasGroup.alpha > 0)
		{
			canvasGroup.alpha -= 0.03f;
			yield return new WaitForFixedUpdate();
		}
	}

	void SetProgress(float value)
	{
		loadingProgress.value = value;
		// The cast truncates: 0.9 shows 90% and 0.999 shows 99%.
		loadingProgressTxt.text = ((int)(value * 100)).ToString() + "%";
	}
}
