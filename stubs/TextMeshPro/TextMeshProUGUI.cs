// Stand-in for TextMeshPro (TMPro): the UI text component, holding its text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
