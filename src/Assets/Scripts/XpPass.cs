using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class XpPass : MonoBehaviour
{
	public TMP_Text nextLevelTxt;

	public Slider levelSlider;

	public float sliderWidthPerLevel = 450;

	[SerializeField]
	public XpPassReward[] rewards;
	public Sprite goldRewardIcon, gemRewardIcon, chestRewardIcon;
	public GameObject rewardCardPrefab, xpLevelPointPrefab;// these are original copies, every time an UI is open, these are copied and display as children of the parent transforms (xpLevelPointsParent,rewardCardsParent)
	public Sprite disabledXpPointIcon;

	public Transform xpLevelPointsParent, rewardCardsParent;

    // Start is called before the first frame update
    void Start()
    {
		Refresh();
    }

	public void Show()
	{
		gameObject.SetActive(true);
		Refresh();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Refresh()
	{
		nextLevelTxt.text = DBmanager.LevelInt + 1 + "";


		// Bubble sort by ascending level, done in place, so the rewards array stays reordered.
		for(int a=0;a<=rewards.Length-2;a++)
		{
			for(int b=0;b<=rewards.Length-2;b++)
			{
				if (rewards[b].level>rewards[b+1].level)
				{
					var reward = rewards[b + 1];
					rewards[b + 1] = rewards[b];
					rewards[b] = reward;
				}
			}
		}


		rewardCardPrefab.SetActive(false);// hide the copy, it is just to hold values for easy copying of cloned objects
		xpLevelPointPrefab.SetActive(false);//hide the copy, it is just to hold values for easy copying of cloned objects


		//destroy all children which are not the original copy, they could be objects from previous refreshes, so we destroy them to prevent duplicates
		for (int a=0;a< xpLevelPointsParent.childCount;a++)
		{
			if(xpLevelPointsParent.GetChild(a)!=xpLevelPointPrefab.transform)
			Destroy(xpLevelPointsParent.GetChild(a).gameObject);
		}

		for(int a=0;a< rewardCardsParent.childCount; a++)
		{
			if (rewardCardsParent.GetChild(a) != rewardCardPrefab.transform)
			Destroy(rewardCardsParent.GetChild(a).gameObject);
		}

		// Templates are enabled before cloning so clones start active, then hidden again after.
		rewardCardPrefab.SetActive(true);// we made the copy inactive earlier, we have to enable it too for cloning purposes
		xpLevelPointPrefab.SetActive(true);//again we must enable it so as to allow cloning

		// The first point is labelled 1 and comes before the reward points, so there is one more
		// point than there are rewards.
		GameObject firstLevelPoint = Instantiate(xpLevelPointPrefab, xpLevelPointsParent);
		firstLevelPoint.GetComponentInChildren<TMP_Text>().text = 1 + "";

		



		foreach (var reward in rewards)
		{
			GameObject newReward = Instantiate(rewardCardPrefab, rewardCardsParent);

			GameObject newLevel = Instantiate(xpLevelPointPrefab, xpLevelPointsParent);
			
			//set level text on this card
			newLevel.GetComponentInChildren<TMP_Text>().text = reward.level + "";

			//set prize amount on this card
			newReward.GetComponentInChildren<TMP_Text>().text = (reward.amount>=1000)?reward.amount.ToString("0,000"):reward.amount.ToString();

			//set appropriate reward icons on this card
			switch (reward.rewardType)
			{
				case XpRewardType.Gold:
					newReward.transform.GetChild(1).GetComponent<Image>().sprite = goldRewardIcon;
					break;
				case XpRewardType.Gems:
					newReward.transform.GetChild(1).GetComponent<Image>().sprite = gemRewardIcon;
					break;
				case XpRewardType.Chest:
					newReward.transform.GetChild(1).GetComponent<Image>().sprite = chestRewardIcon;
					// Chests show no amount.
					newReward.GetComponentInChildren<TMP_Text>().text = "";
					break;
			}

			//check if reward has been stripped off on this card, and set appropriate level icon
			if (reward.level > DBmanager.Level)
			{
				newLevel.GetComponent<Image>().sprite = disabledXpPointIcon;
				newReward.GetComponent<Button>().interactable = false;
			}

			// Collected rewards are disabled, and child 3 is shown as their marker.
			if(DBmanager.ExpPassCollected.Contains(reward.level))
			{
				newReward.GetComponent<Button>().interactable = false;
				newReward.transform.GetChild(3).gameObject.SetActive(true);
			}
			// Each iteration's reward is captured separately, so each card passes its own level.
			newReward.GetComponent<Button>().onClick.AddListener((() => OnRewardCollect(reward.level)));
		}

		levelSlider.GetComponent<RectTransform>().sizeDelta = new Vector2(sliderWidthPerLevel * rewards.Length-2, levelSlider.GetComponent<RectTransform>().sizeDelta.y);

		rewardCardPrefab.SetActive(false);//hide the copy
		xpLevelPointPrefab.SetActive(false);//hide the copy

		levelSlider.value = DBmanager.Level / rewards[rewards.Length - 1].level;
		

	}



	public void OnRewardCollect(int level)
	{

		// Stops a reward from being collected twice.
		if(DBmanager.ExpPassCollected.Contains(level))//this reward has been stripped off before
		{
			return;
		}

		foreach (var reward in rewards)
		{
			if (reward.level == level)//we've found a reward that matches the level reward selected
			{
				// Only the first reward with this level is granted, because of the break below.
				DBmanager.AddCollectedExpPass(level);

				switch(reward.rewardType)
				{
					case XpRewardType.Gold:
						DBmanager.SetCoins(DBmanager.Coins + reward.amount, false);
						break;
					case XpRewardType.Gems:
						DBmanager.SetGems(DBmanager.Gems + reward.amount, false);
						break;
					case XpRewardType.Chest:
						ChestOpener.instance.OpenChest();
						break;
				}

				break;
			}
		}

		// Rebuilds the cards so the collected marker appears.
		Refresh();
	}
}
