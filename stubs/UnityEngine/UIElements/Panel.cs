// Stands in for UI Toolkit's panels (IPanel, FocusController), UIDocument, PanelRenderer (Unity 6.5),
// PanelSettings and the UI assets. One panel per PanelSettings asset (documents without one share a default);
// a document's root joins its panel's tree while the component is enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    public class FocusController
    {
        public VisualElement focusedElement { get; internal set; }
    }

    sealed class Panel : IPanel
    {
        internal static readonly List<Panel> all = new List<Panel>();
        static Panel defaultPanel;
        readonly Dictionary<VisualElement, float> order = new Dictionary<VisualElement, float>();
        public VisualElement visualTree { get; } = new VisualElement { name = "PanelRoot" };
        public FocusController focusController { get; } = new FocusController();

        Panel()
        {
            visualTree.elementPanel = this;
            all.Add(this);
        }

        internal static Panel For(PanelSettings settings)
        {
            UiLoop.Ensure();
            if (settings == null) return defaultPanel ??= new Panel();
            return settings.panel ??= new Panel();
        }

        // Places a document root among the panel's roots by sorting order (later draws on top).
        internal void AddRoot(VisualElement root, float sortingOrder)
        {
            order[root] = sortingOrder;
            List<VisualElement> roots = visualTree.children;
            int i = 0;
            while (i < roots.Count && order.TryGetValue(roots[i], out float o) && o <= sortingOrder) i++;
            visualTree.HierarchyInsert(i, root);
        }

        internal void RemoveRoot(VisualElement root)
        {
            order.Remove(root);
            if (root.parent == visualTree) root.RemoveFromHierarchy();
        }

        // Moves a subtree to another panel (or none): DetachFromPanelEvent while still in the old one,
        // AttachToPanelEvent once in the new one.
        internal static void Change(VisualElement root, Panel to)
        {
            Panel from = root.elementPanel;
            if (from == to) return;
            List<VisualElement> tree = new List<VisualElement>();
            root.CollectTree(tree);
            if (from != null)
                foreach (VisualElement e in tree) e.Deliver(DetachFromPanelEvent.GetPooled(from, to));
            foreach (VisualElement e in tree)
            {
                if (from != null)
                {
                    if (from.focusController.focusedElement == e) from.focusController.focusedElement = null;
                    UiLoop.Detached(e);
                }
                e.elementPanel = to;
                if (to != null) UiLoop.Attached(e);
            }
            if (to != null)
                foreach (VisualElement e in tree) e.Deliver(AttachToPanelEvent.GetPooled(from, to));
        }
    }

    public class PanelSettings : ScriptableObject
    {
        internal Panel panel;
    }

    // Art (ScriptableObjects in Unity): blank placeholders here, as Resources gives them.
    public class StyleSheet : Object { }
    public class VectorImage : Object { }

    public class UIDocument : MonoBehaviour
    {
        public PanelSettings panelSettings;
        public float sortingOrder;
        VisualElement m_root;
        Panel m_panel;

        // Made anew each time the document is enabled; disabling drops the old tree, as in Unity.
        public VisualElement rootVisualElement => m_root ??= new VisualElement { name = gameObject.name + "-container" };

        void OnEnable()
        {
            m_panel = Panel.For(panelSettings);
            m_panel.AddRoot(rootVisualElement, sortingOrder);
        }

        void OnDisable()
        {
            if (m_root != null) m_panel?.RemoveRoot(m_root);
            m_root = null;
        }
    }

    public class PanelRenderer : MonoBehaviour
    {
        public PanelSettings panelSettings;
        public int sortingOrder;
        readonly List<Action<PanelRenderer, VisualElement, int>> reloadCallbacks = new List<Action<PanelRenderer, VisualElement, int>>();
        int version;
        Panel m_panel;

        // Stand-in only: the root that the reload callbacks were given.
        public VisualElement rootVisualElement { get; private set; }

        public void RegisterUIReloadCallback(Action<PanelRenderer, VisualElement, int> callback) => reloadCallbacks.Add(callback);

        void OnEnable()
        {
            m_panel = Panel.For(panelSettings);
            rootVisualElement = new VisualElement { name = gameObject.name + "-container" };
            m_panel.AddRoot(rootVisualElement, sortingOrder);
            version++;
            foreach (var callback in reloadCallbacks.ToArray()) callback(this, rootVisualElement, version);
        }

        void OnDisable()
        {
            if (rootVisualElement != null) m_panel?.RemoveRoot(rootVisualElement);
            rootVisualElement = null;
        }
    }
}
