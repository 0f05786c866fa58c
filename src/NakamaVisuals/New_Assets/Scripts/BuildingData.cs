/*
 * Defines the data types for buildings: the saved state of a placed building, a building asset
 * with its levels and resource settings, and the level and stat entries shown for each level.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuildingState
{
    public string id;
    public int level;
    public Vector3 position;
    public System.DateTime lastCollectedTimestamp;

    /// <summary>
    /// Keeps the id, level, position and last collection time of a placed building.
    /// </summary>
    public BuildingState(string m_id, int m_level, Vector3 m_position, System.DateTime _lastCollectedTimestamp)
    {
        id = m_id;
        level = m_level;
        position = m_position;
        lastCollectedTimestamp = _lastCollectedTimestamp;
    }

}


[CreateAssetMenu(fileName = "Building01", menuName = "GameData/BuildingData", order = 1)]
public class BuildingData : ScriptableObject
{
    public string buildingName;
    /// <summary>
    /// A new asset starts with one level costing 1000; serialized values replace this once the
    /// asset is edited.
    /// </summary>
    public List<BuildingLevel> levels = new List<BuildingLevel>
    {
        new BuildingLevel(1,new List<BuildingStat>(), 1000),
    };
    public string description;
    public bool collectable;
    public CollectablesData.ResourceType resourceType;

    /// <summary>
    /// Holds three rates, one per array slot.
    /// </summary>
    public float[] productinoRates = new float[3];

}

[System.Serializable]
public class BuildingStat
{
    public string name;
    public string value;
    public Sprite image;

    public BuildingStat(string _name, string _value, Sprite _image)
    {
        name = _name;
        value = _value;
        image = _image;
    }
}

[System.Serializable]
public class BuildingLevel
{
    public int level;
    public List<BuildingStat> stats;
    /// <summary>
    /// The constructor sets price, but xpGain keeps its default of 100 unless it is edited in the
    /// inspector.
    /// </summary>
    public int price = 1000;
    public int xpGain = 100;

    public BuildingLevel(int _level, List<BuildingStat> _stats, int _price)
    {
        level = _level;
        stats = _stats;
        price = _price;
    }

}
