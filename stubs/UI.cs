// Stand-in for Unity's UI (uGUI) types: events, Button, Canvas, RectTransform and the physics
// raycaster. Nothing is drawn; the host plays the EventSystem and presses buttons by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        // Listeners added at run time belong to this button only (a clone starts with none).
        readonly ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => clicked;
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class PhysicsRaycaster : MonoBehaviour { }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        // Layout is computed on demand here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public class RectTransform : Component
    {
        public enum Axis { Horizontal, Vertical }

        // Unity's default: 100 x 100 around a centred pivot.
        public Rect rect { get; private set; } = new Rect(-50f, -50f, 100f, 100f);

        // Keeps the pivot in the middle as the size changes.
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect r = rect;
            rect = axis == Axis.Horizontal ? new Rect(-size / 2f, r.y, size, r.height) : new Rect(r.x, -size / 2f, r.width, size);
        }
    }
}
