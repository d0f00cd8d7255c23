// Stand-in for TextMesh Pro's UI text and dropdown: text with a preferred size estimated from
// its lines (8 px a character, 20 px a line), and the dropdown's chosen option.
using System;
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;

        string[] Lines => string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n');
        public float preferredWidth => Lines.Select(l => l.TrimEnd('\r').Length).DefaultIfEmpty(0).Max() * 8f;
        public float preferredHeight => Lines.Length * 20f;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }
}
