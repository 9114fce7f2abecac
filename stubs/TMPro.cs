// Stand-in for TextMeshPro's base types (TMPro): the input validator base, the text and the dropdown.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        public int value { get; set; }
    }
}
