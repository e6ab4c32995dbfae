// Stand-in for TextMeshPro (TMPro): the dropdown and text the menus and lobby use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        internal override string Describe() => $"TMP Text \"{text}\"";
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int current;

        public int value
        {
            get => current;
            set
            {
                int v = System.Math.Clamp(value, 0, System.Math.Max(0, options.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// The real dropdown also refreshes its caption when cleared; this stub has no caption and
        /// only empties the list and index.
        /// </summary>
        public void ClearOptions() { options.Clear(); current = 0; }
        public void AddOptions(List<string> names) => options.AddRange(names.Select(n => new OptionData(n)));
        public void AddOptions(List<OptionData> data) => options.AddRange(data);
        internal override string Describe() =>
            "Dropdown [" + string.Join(", ", options.Select((o, i) => (i == current ? "*" : "") + o.text)) + "]" + (interactable ? "" : " (not interactable)");
    }
}
