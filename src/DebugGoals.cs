/*
 * Component whose only method, Start, is empty.
 */
using UnityEngine;
using DG.Tweening;

public class DebugGoals : MonoBehaviour {

	void Start () {
        
	}
}
