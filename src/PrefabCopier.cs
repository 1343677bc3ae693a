/*
 * Holds inspector references to a source and a target GameObject.
 */
using UnityEngine;

public class PrefabCopier : MonoBehaviour
{
    public GameObject sourceObject;
    public GameObject targetObject;
}
