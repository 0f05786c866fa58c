/*
 * Shows trade offers fetched from the server and lets the player accept one. Refresh hides every
 * pooled list entry, clears the detail panel, downloads the offers, grows the entry pool to fit,
 * and fills each entry with the item's icon, name and a click handler that calls SelectTrade by
 * id. SelectTrade fills the detail panel and enables the accept button only for another player's
 * affordable offer. OnAcceptClicked rechecks those rules and starts acceptOffer, which posts to
 * the server and, on reply "0", deducts the costs locally, adds the item and refreshes. Balances
 * and the player name come from the static DBmanager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

using Newtonsoft.Json;
using System.Threading.Tasks;

public class TradeMenu : MonoBehaviour
{
	public Transform tradeListParent;//made accessible in inspector
	public GameObject tradeListItem;
	public Button refreshIndicator;//it is a button that retrieves  new data every single click
	public TMP_Text coinsTxt, gemsTxt;

	/// <summary>
	/// Entries created by Refresh and reused across refreshes; the pool only grows, and entries
	/// past the current trade count stay inactive.
	/// </summary>
	public List<GameObject> pooledEntries;

	/// <summary>
	/// Offers from the last download, rebuilt on every Refresh; pieces that fail to deserialize are
	/// left out.
	/// </summary>
	public List<TradeRequest> trades;

	[Header("Selected Trade Data")]
	public TradeRequest selectedTrade;
	public TMP_Text sellerNameTxt;
	public GameObject coinsItem,gemsItem,metalsItem,oxygenItem;
	public Image itemImg;
	public Sprite defaultFrame,mineFrame;
	public Button acceptBtn;


	/// <summary>
	/// True from the start of Refresh until it has finished filling the list.
	/// </summary>
	public bool refreshing;

	// Start is called before the first frame update
	void Start()
    {
		pooledEntries = new List<GameObject>();
		refreshIndicator.onClick.AddListener(Refresh);
		acceptBtn.onClick.AddListener(OnAcceptClicked);

		Refresh();
	}

	// Update is called once per frame
	void Update() { }

	/// <summary>
	/// async void so it can be wired to a button; it yields with Task.Yield until the request
	/// completes instead of using a coroutine.
	/// </summary>
	public async void Refresh()
	{
		refreshing = true;
		refreshIndicator.interactable = false;
		refreshIndicator.GetComponent<Rotator>().enabled = true;


		// Hide every entry first so rows from a previous, longer list don't stay visible.
		foreach(GameObject go in pooledEntries)
		{
			go.SetActive(false);
		}

		coinsTxt.text = DBmanager.Coins.ToString();
		gemsTxt.text = DBmanager.Gems.ToString();

		// Clear the detail panel, because the old selection may not exist in the new list.
		selectedTrade = null;
		coinsItem.SetActive(false);
		gemsItem.SetActive(false);
		metalsItem.SetActive(false);
		oxygenItem.SetActive(false);
		acceptBtn.interactable = false;
		itemImg.sprite = null;

		using(UnityWebRequest www=UnityWebRequest.Get(DBmanager.phpRoot+"get_trades.php"))
		{
			var operation = www.SendWebRequest();
			while (!operation.isDone)
			{
				await Task.Yield();
			}
			
			// A body containing "0 results", in any letter case, means there are no offers.
			if(www.downloadHandler.text.ToLower().Contains("0 results"))
			{
				Debug.Log("No trade requests for now");
				trades = new List<TradeRequest>();
			}
			else
			{
				// Otherwise the body is split on <td> and each piece is tried as one JSON offer;
				// pieces that throw are skipped by the catch.
				string[] splitted = www.downloadHandler.text.Split(new string[] { "<td>" }, System.StringSplitOptions.RemoveEmptyEntries);

				trades = new List<TradeRequest>();

				foreach (string splittedString in splitted)
				{
					
					try
					{
						var trade = JsonConvert.DeserializeObject<TradeRequest>(splittedString);
						trades.Add(trade);
						// Moves the player's own offer to the front by swapping with index 0: with
						// [A, B] and own offer C appended, the list becomes [C, B, A]. With
						// several own offers, the last one read ends up first.
						if (trade.seller == DBmanager.username)
						{
							trades[trades.Count - 1] = trades[0];//put it at the front;
							trades[0] = trade;
						}
					}
					catch
					{
						continue;
					}
				}

				Debug.Log($"Added {trades.Count} trades from {splitted.Length} entries");
			}
		}

		// Create only the shortfall: with 5 pooled entries and 8 trades, 3 new inactive entries
		// are added; with fewer trades nothing is destroyed.
		int tradesAdded = trades.Count - pooledEntries.Count;
		if(tradesAdded>0)
		{
			for (int a = 0; a < tradesAdded; a++)
			{
				GameObject newEntry = Instantiate(tradeListItem, tradeListParent);
				newEntry.SetActive(false);
				pooledEntries.Add(newEntry);
			}
		}

		if (trades.Count>pooledEntries.Count)
		{
			Debug.LogError("Somethings wrong, I can feel it");
		}

		// Entry a always shows trades[a]; a trade whose item Inventory doesn't know leaves its
		// entry hidden.
		for (int a = 0; a < trades.Count; a++)
		{
			TradeRequest trade = trades[a];
			InventoryItem item = Inventory.GetInventoryItem(trade.item);
			if(item==null)
			{
				Debug.LogError("Couldn't find any inventory item for " + trade.item);
				continue;
			}



			pooledEntries[a].SetActive(true);
			pooledEntries[a].transform.GetChild(0).GetComponent<Image>().sprite = item.image;
			pooledEntries[a].GetComponentInChildren<TMP_Text>().text = trade.item;
			// Drop the previous refresh's listener first, or one click would fire several
			// selections. The lambda captures the loop-local trade, so each entry keeps its own
			// id.
			pooledEntries[a].GetComponent<Button>().onClick.RemoveAllListeners();
			pooledEntries[a].GetComponent<Button>().onClick.AddListener(() => SelectTrade(trade.id));

			pooledEntries[a].GetComponent<Image>().sprite = trade.seller == DBmanager.username ? mineFrame : defaultFrame;
		}

		refreshIndicator.interactable = true;
		refreshIndicator.GetComponentInChildren<Rotator>(true).enabled = false;

		refreshing = false;

	}

	public void SelectTrade(TradeRequest trade)
	{
		SelectTrade(trade.id);
	}

	/// <summary>
	/// Linear search of the last downloaded list; an unknown id leaves selectedTrade null and the
	/// panel unchanged.
	/// </summary>
	public void SelectTrade(int id)
	{
		selectedTrade = null;
		foreach (TradeRequest trade in trades)
		{
			if (trade.id == id)
			{
				selectedTrade = trade;
				break;
			}
		}

		if(selectedTrade==null)
		{
			Debug.Log("No matching trade request");
			return;
		}

		bool isMine = selectedTrade.seller == DBmanager.username;


		InventoryItem item = Inventory.GetInventoryItem(selectedTrade.item);

		itemImg.sprite = item.image;

		

		// Each cost row is shown only when that cost is above zero.
		if(selectedTrade.coins>0)
		{
			coinsItem.SetActive(true);
			coinsItem.GetComponentInChildren<TMP_Text>().text = selectedTrade.coins.ToString();
		}
		else
		{
			coinsItem.SetActive(false);
		}

		if (selectedTrade.gems > 0)
		{
			gemsItem.SetActive(true);
			gemsItem.GetComponentInChildren<TMP_Text>().text = selectedTrade.gems.ToString();
		}
		else
		{
			gemsItem.SetActive(false);
		}

		if (selectedTrade.metals > 0)
		{
			metalsItem.SetActive(true);
			metalsItem.GetComponentInChildren<TMP_Text>().text = selectedTrade.metals.ToString();
		}
		else
		{
			metalsItem.SetActive(false);
		}

		if (selectedTrade.oxygen > 0)
		{
			oxygenItem.SetActive(true);
			oxygenItem.GetComponentInChildren<TMP_Text>().text = selectedTrade.oxygen.ToString();
		}
		else
		{
			oxygenItem.SetActive(false);
		}

		sellerNameTxt.text = selectedTrade.seller;


		acceptBtn.interactable = !isMine && isTradeAffordable(selectedTrade);
	}

	/// <summary>
	/// Each cost is compared with the matching DBmanager balance, the oxygen cost against Trophies;
	/// an equal amount counts as affordable.
	/// </summary>
	public bool isTradeAffordable(TradeRequest trade)
	{
		return DBmanager.Coins >= trade.coins && DBmanager.Gems >= trade.gems && DBmanager.Metal >= trade.metals && DBmanager.Trophies >= trade.oxygen;
	}

	

	/// <summary>
	/// Repeats the selection checks, since balances or the selection may have changed after the
	/// button was enabled.
	/// </summary>
	public void OnAcceptClicked()
	{
		if(selectedTrade==null)
		{
			Debug.Log("No offer is selected to accept");
			return;
		}

		if (selectedTrade.seller == DBmanager.username)
		{
			Debug.LogError("Cannot accept my own offer, This is illegal");
			return;
		}

		if (!isTradeAffordable(selectedTrade))
		{
			Debug.Log("Insufficient resources to complete the trade (LC)");
			return;
		}

		StartCoroutine(acceptOffer(selectedTrade));
	}

	/// <summary>
	/// The button is disabled while the request is pending so the same offer can't be sent again by
	/// clicking.
	/// </summary>
	private IEnumerator acceptOffer(TradeRequest trade)
	{
		
		acceptBtn.interactable = false;

		WWWForm form = new WWWForm();
		form.AddField("name", DBmanager.username);
		form.AddField("id", trade.id);
		WWW www = new WWW(DBmanager.phpRoot + "accept_trade.php", form);
		yield return www;
		// Only an exact "0" reply counts as success; any other text is logged and local balances
		// stay unchanged.
		if(www.text=="0")
		{
			Debug.Log("Trade success");
			//recalculate stuff because they've changed
			DBmanager.SetCoins(DBmanager.Coins-trade.coins, true);
			DBmanager.SetGems(DBmanager.Gems-trade.gems, true);
			DBmanager.SetTrophies(DBmanager.Trophies - trade.oxygen, true);
			DBmanager.SetMetal(DBmanager.Metal - trade.metals, true);
			DBmanager.AddInventoryItem(Inventory.GetInventoryItem(trade.item));
			Refresh();
			
		}
		else
		{
			Debug.Log("I wanted to trade, but server said :" + www.text);
		}
		www.Dispose();

		acceptBtn.interactable = true;

	}





	/// <summary>
	/// Reloads offers and balances every time the menu opens.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
		Refresh();
	}
	public void Close()
	{
		gameObject.SetActive(false);
	}



}
