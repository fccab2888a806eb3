using UnityEngine;

/// <summary>
/// Logs which numbered button was clicked.
/// </summary>
public class UITest : MonoBehaviour
{
    public int m_buttonNumber;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnTestClick()
    {
        Debug.Log("Button " + m_buttonNumber.ToString());
    }
}
