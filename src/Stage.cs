/*
 * Describes one road stage: its obstacle prefabs, scenery pieces, length in scenery pieces, and
 * stagesCount, which LevelManager advances and resets during play.
 */
using UnityEngine;
using System;

[Serializable]
public class Stage{
	public string name;
	public int length;
	public bool matchObstacles;
	/// <summary>
	/// How many entries at each end of scenery are opening and closing pieces; 0 disables this.
	/// </summary>
	public int startEndSceneries;
   public GameObject[] obstacles;
    public Transform[] scenery;
	private SpawnProbability[] probabilities;
	private ObstacleObject[] properties;
	[HideInInspector]
	public int obstaclesCount;
	[HideInInspector]
	public int stagesCount;

    public SpawnProbability[] Probabilities {
        get {
            return probabilities;
        }
        set {
            probabilities = value;
        }
    }

    public ObstacleObject[] Properties{
        set { properties = value;}	
        get { return properties; }
    }

    /// <summary>
    /// Fills both arrays index for index with obstacles; an entry is null where a prefab lacks that
    /// component.
    /// </summary>
    public void Initialize(){
        obstaclesCount = obstacles.Length;
        probabilities = new SpawnProbability[obstaclesCount];
        properties = new ObstacleObject[obstaclesCount];
        for (int i = 0; i < obstaclesCount; i++) {
            probabilities[i] = obstacles[i].GetComponent<SpawnProbability>();
            properties[i] = obstacles[i].GetComponent<ObstacleObject>();
        }
    }
}
