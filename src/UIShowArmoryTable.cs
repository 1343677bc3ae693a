using UnityEngine;

/// <summary>
/// An empty component. Start and Update do nothing.
/// </summary>
public class UIShowArmoryTable : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
