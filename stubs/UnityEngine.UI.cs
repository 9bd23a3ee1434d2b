// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): components that hold a text, a sprite or a click; nothing is drawn.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A click's listeners; a struct, so that Instantiate copies them as Unity does.</summary>
    public struct UnityEvent
    {
        UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public Events.UnityEvent onClick;

        /// <summary>Stand-in only: the player's click, heard while the button is interactable and shown.</summary>
        public void Click()
        {
            if (interactable && gameObject.activeInHierarchy)
                onClick.Invoke();
        }
    }
}
