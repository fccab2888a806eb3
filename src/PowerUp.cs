/*
 * Holds per-level power-up settings; level indexes the five-entry duration and amount arrays and
 * the shared upgrade costs, so it must stay within range.
 */
using System;

[Serializable]
public class PowerUp {
	public int level = 0;
	public string name = "Name";
	public string iconName = "Icon";
	public float[] duration = new float[5];
	public int[] amount = new int[5];

	public float Duration {
		get { return duration[level]; }
	}

	public int Amount {
		get { return amount[level]; }
	}

	public int Cost {
		get { return GameData.Instance.upgradeCosts[level]; }
	}
}
