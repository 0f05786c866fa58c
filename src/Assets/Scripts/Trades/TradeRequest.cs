/*
 * Trade offer deserialized from server JSON: seller, item, resource costs.
 */
using UnityEngine;

[System.Serializable]public class TradeRequest 
{
	public int id;
	public string seller;
	public string item;

	public int coins, gems, metals, oxygen;

}
