/*
 * Tab button component whose Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabButton : MonoBehaviour
{
	public void Update()
	{
	}
}
