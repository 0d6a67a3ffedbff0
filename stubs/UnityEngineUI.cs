// Stand-in for Unity's UI package (UnityEngine.UI), which no registry here serves: the text
// component that the menu writes to. Nothing is drawn; the host reads the text.
namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text = "";
	}
}
