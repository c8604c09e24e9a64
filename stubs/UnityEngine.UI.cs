// Stand-in for Unity's UI components (namespace UnityEngine.UI): plain data that the scripts set and
// the host prints; a Button's onClick is what a click calls.
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
		public enum Type { Simple, Filled }
		public Type type;
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Button : Behaviour {
		public bool interactable = true;
		public Image image;
		public UnityEvent onClick = new UnityEvent();
	}

	public class InputField : Behaviour {
		string value = "";
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();

		/// <summary>Setting it tells onValueChanged, as typing does.</summary>
		public string text {
			get => value;
			set {
				this.value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class CanvasGroup : Component {
		public float alpha = 1;
	}
}
