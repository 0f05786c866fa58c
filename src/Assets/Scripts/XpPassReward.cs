/*
 * Serializable reward entry: unlocking level, reward type and amount.
 */
using UnityEngine;
using System;

[System.Serializable]
public class XpPassReward 
{
	private string name => level.ToString();
	public int level;

	public XpRewardType rewardType;
	public int amount;

}
