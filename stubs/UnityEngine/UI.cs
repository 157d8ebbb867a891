// Stands in for the Unity engine's UI: each control keeps its value for the host to set and show.
// There is no event system: the host calls what a control's events are wired to.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.black;
    }

    public class Selectable : Behaviour
    {
        public Image image { get; set; }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        float sliderValue;

        public float value
        {
            get => sliderValue;
            set => sliderValue = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Dropdown : Selectable
    {
        public int value { get; set; }
    }
}
