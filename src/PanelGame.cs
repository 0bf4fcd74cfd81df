/*
 * Component whose empty Start holds no state or behaviour.
 */
using UnityEngine;

public class PanelGame : MonoBehaviour {
	void Start () {
	}
}
