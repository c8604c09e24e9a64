// The engine's part: starts the game, runs its frames at 60 a second, does what the player types and
// prints what the screen shows.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public static class Host {
	/// <summary>Starts the game: ABTestManager's Start first, then the play scene.</summary>
	public static string Boot(){
		Engine.Reset();
		Resources.missing = Scene.MakeResource;
		SceneManager.Register("PlayScene", Scene.Build);
		new GameObject("ABTestManager").AddComponent<ABTestManager>();
		Engine.Frame();
		SceneManager.LoadScene("PlayScene");
		Engine.Run(2/60f);
		return Show();
	}

	/// <summary>click NAME [N], type TEXT, hold S, wait S, drag DX DY, pinch D; then the screen.</summary>
	public static string Command(string line){
		string[] w = line.Trim().Split(' ');
		string rest = line.Trim().Substring(w[0].Length).Trim();
		switch(w[0]){
			case "click":
				Button button = Object.FindObjectsOfType<Button>().Where(b => b.name == w[1] && b.enabled && b.interactable).ElementAtOrDefault(w.Length > 2 ? int.Parse(w[2]) - 1 : 0);
				if(button == null)
					return "no button " + rest + "\n";
				button.onClick.Invoke();
				Engine.Frame();
				break;
			case "type":
				InputField field = Object.FindObjectsOfType<InputField>().FirstOrDefault();
				if(field == null)
					return "no input field\n";
				field.text = rest;
				Engine.Frame();
				break;
			case "hold":
				Input.mouseHeld = true;
				Engine.Run(Number(w[1]));
				Input.mouseHeld = false;
				break;
			case "wait":
				Engine.Run(Number(w[1]));
				break;
			case "drag":
				Touches(1, new Vector2(Number(w[1]), Number(w[2])));
				break;
			case "pinch":
				Touches(2, new Vector2(Number(w[1]), 0));
				break;
			default:
				return "commands: click NAME [N], type TEXT, hold S, wait S, drag DX DY, pinch D, quit\n";
		}
		return Show();
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// One finger moves by move, or two fingers move apart by move.x, over a quarter of a second.
	static void Touches(int fingers, Vector2 move){
		Vector2 step = move/15f, a = new Vector2(140, 960), b = new Vector2(940, 960);
		for(int i = 0; i < 15; i++){
			a += fingers == 1 ? step : -step/2;
			b += step/2;
			Input.touches = fingers == 1
				? new[]{ new Touch{ position = a, deltaPosition = step } }
				: new[]{ new Touch{ position = a, deltaPosition = -step/2 }, new Touch{ position = b, deltaPosition = step/2 } };
			Engine.Frame();
		}
		Input.touches = new Touch[0];
	}

	/// <summary>The cars on that road, parked ones too.</summary>
	public static Transform[] Cars(Road road){
		float start = road.transform.position.z;
		return Object.FindObjectsOfType<Collider>().Where(c => c.tag == "Obstacle" && c.transform.position.z > start && c.transform.position.z < start + road.length).Select(c => c.transform).ToArray();
	}

	/// <summary>Each active text, button and bar; the cars near the path on the road ahead; the camera.</summary>
	public static string Show(){
		StringBuilder s = new StringBuilder("-- screen --\n");
		foreach(Behaviour b in Object.FindObjectsOfType<Behaviour>().Where(b => b.enabled)){
			if(b is Text t)
				s.AppendLine(b.name + ": " + t.text);
			else if(b is TextMeshPro m)
				s.AppendLine(b.name + ": " + m.text);
			else if(b is InputField f)
				s.AppendLine(b.name + ": " + f.text);
			else if(b is Image i && i.type == Image.Type.Filled)
				s.AppendLine(b.name + ": " + Mathf.RoundToInt(i.fillAmount*100) + "%");
			else if(b is Button u)
				s.AppendLine("[" + b.name + "]" + (u.interactable ? "" : " (disabled)"));
		}
		GameController gc = GameController.instance;
		if(gc != null && gc.roads.Count > 0)
			s.AppendLine("Cars: " + string.Join(" ", Cars(gc.roads[0]).Where(c => Mathf.Abs(c.position.x) < 4).Select(c => c.position.x.ToString("0.0", CultureInfo.InvariantCulture))));
		if(gc != null)
			s.AppendLine("Camera: " + gc.cam.position);
		return s.ToString();
	}
}
