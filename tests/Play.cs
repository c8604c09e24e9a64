using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game in this process through the example's commands. Launch is a new start of the app:
/// the game's static fields go back to what they were at the first start, as a new process has them.
/// </summary>
static class Play {
	static Dictionary<FieldInfo, object> firstStatics;
	public static StringWriter Log;
	public static StringBuilder Seen;

	public static string Launch(string cohort = null, string culture = "en-US"){
		if(firstStatics == null)
			firstStatics = typeof(GameController).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(f => !f.IsLiteral && !f.IsInitOnly && !f.FieldType.ContainsGenericParameters).ToDictionary(f => f, f => f.GetValue(null));
		foreach(KeyValuePair<FieldInfo, object> f in firstStatics)
			f.Key.SetValue(null, f.Value);
		Environment.SetEnvironmentVariable("COHORT", cohort);
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		UnityEngine.Random.InitState(3);
		Log = new StringWriter();
		Console.SetOut(Log);
		Seen = new StringBuilder();
		return Seen.Append(Host.Boot()).ToString();
	}

	/// <summary>Launches, presses Play and waits until the line stands at the start.</summary>
	public static string Ready(string cohort = null){
		Launch(cohort);
		Do("click Play");
		return Do("wait 2");
	}

	public static string Do(string command){
		string screen = Host.Command(command);
		Seen.Append(screen);
		return screen;
	}

	/// <summary>The value shown on the line "name: value".</summary>
	public static string Shown(string screen, string name) => screen.Split('\n').Last(l => l.StartsWith(name + ": ")).Substring(name.Length + 2);

	/// <summary>Places a car that stands still on a lane (the first by default) of the road ahead, x from the path.</summary>
	public static GameObject Park(float x, int lane = 0){
		Road road = GameController.instance.roads[0];
		return Object.Instantiate(road.carPrefab, road.transform.position + new Vector3(x, 0, road.laneStart + (lane + 0.5f)*road.laneWidth), Quaternion.identity);
	}

	/// <summary>Parks a car in the path and sends the next animal into it.</summary>
	public static string Crash(){
		Park(0);
		Do("hold 0.2");
		return Do("wait 1");
	}

	/// <summary>
	/// Waits for a clear path, holds until the whole line has left and waits until the camera is at
	/// the next stop.
	/// </summary>
	public static string Cross(){
		GameController gc = GameController.instance;
		int roads = gc.roads.Count;
		for(int i = 0; i < 400 && !Clear(gc.roads[0]); i++)
			Do("wait 0.1");
		Do("hold 1.2");
		string screen = Do("wait 0.1");
		for(int i = 0; i < 60 && gc.roads.Count == roads && !gc.isGameOver; i++)
			screen = Do("wait 0.1");
		return gc.isGameOver ? screen : Do("wait 0.7");
	}

	public static string CompleteLevel(){
		string screen = "";
		while(GameController.instance.roads.Count > 0 && !GameController.instance.isGameOver)
			screen = Cross();
		return Do("wait 1");
	}

	// No moving car comes within 1.5 of the path while a line of up to seven, running at 5, crosses its lane.
	static bool Clear(Road road){
		float start = road.transform.position.z;
		Transform[] cars = Host.Cars(road);
		Dictionary<Transform, float> before = cars.ToDictionary(c => c, c => c.position.x);
		Do("wait 0.01");
		foreach(Transform car in cars.Where(c => c != null)){
			float x = car.position.x, v = (x - before[car])*60, z = car.position.z - start;
			if(v == 0)
				continue;
			float t1 = (-1.5f - x)/v, t2 = (1.5f - x)/v;
			float from = (z - 0.75f)/5f - 0.1f, to = 0.15f*6 + (z + 0.75f)/5f + 0.15f;
			if(Math.Min(t1, t2) < to && Math.Max(t1, t2) > from)
				return false;
		}
		return true;
	}
}
