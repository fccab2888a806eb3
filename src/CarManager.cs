/*
 * Serializable car and skin data, each with a cost and unlocked flag, held in a component that
 * lists the cars and stores the current car and skin indices.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Car{
	
	public string m_name = string.Empty;
	public string m_prefab = string.Empty;
	public Mesh m_mesh;
	public int m_cost = 0;
	public bool m_unlocked = false;
	public List<Skin> m_skins;
	
	[System.Serializable]
	public class Skin{
		public string m_name;
		public string m_texture;
		public Color m_color1;
		public Color m_color2;
		public int m_cost;
		public bool m_unlocked;
	}
	
}

public class CarManager : MonoBehaviour {
	
	public List<Car> m_cars;
	
	public int m_currentCar;
	public int m_currentSkin;
}
