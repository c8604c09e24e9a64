using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A star of the star lane. ShiftStars moves each one a step ahead along the path, so the next
/// animal meets one.
/// </summary>
public class StarController : MonoBehaviour {
	static List<StarController> stars = new List<StarController>();

	void Awake(){
		stars.Add(this);
	}

	public static void ShiftStars(){
		stars.RemoveAll(s => s == null);
		foreach(StarController s in stars)
			s.transform.position += Vector3.forward*GameController.instance.GetAnimalGap();
	}
}
