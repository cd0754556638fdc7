// A replacement for HorizontalScrollSnap of the Unity UI Extensions, with only what src/ calls:
// CurrentScreen() and Reset(). Its pages are the children of content, each pageWidth wide; as in
// a scroll view, page n shows when content's anchoredPosition.x is -n * pageWidth. Whoever builds
// the scene sets content and pageWidth, as the inspector would.
namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour
	{
		public RectTransform content;
		public float pageWidth;

		/// The page the content stands at, within the pages it has.
		public int CurrentScreen() {
			if (content == null || pageWidth <= 0f) return 0;
			int page = Mathf.RoundToInt(-content.anchoredPosition.x / pageWidth);
			int last = content.childCount - 1;
			if (page > last) page = last;
			if (page < 0) page = 0;
			return page;
		}

		/// Puts the content back at the first page.
		public void Reset() {
			if (content == null) return;
			content.anchoredPosition = new Vector2(0f, content.anchoredPosition.y);
		}
	}
}
