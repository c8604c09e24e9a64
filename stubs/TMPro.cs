// Stand-in for TextMeshPro (namespace TMPro): a 3D text is a component with its text.
namespace TMPro {
	public class TextMeshPro : UnityEngine.Behaviour {
		public string text = "";
	}
}
