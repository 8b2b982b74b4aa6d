// Stand-in for Unity's engine, not Unity itself: the UI components the game sets (UnityEngine.UI).
// They are not drawn; they keep what they are given for the host's text view.
namespace UnityEngine.UI {
	public class Image : Component {
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Text : Component {
		public string text;
		public Color color;
	}

	public class CanvasGroup : Component {
		public float alpha = 1;
	}
}
