// Stand-in helper (not part of Unity): what the screen shows (visible UI texts, OnGUI texts) and pointer clicks by label, for the Player and tests.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class ScreenReader
    {
        // Visible UI texts in canvas sort order, then hierarchy order; then the OnGUI texts of the last frame.
        public static List<string> Lines()
        {
            var texts = new List<TMP_Text>();
            foreach (TMP_Text t in Object.FindObjectsByType<TMP_Text>())
                if (t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text) && t.color.a > 0f && Shown(t.transform)) texts.Add(t);
            texts.Sort((a, b) => Compare(a.transform, b.transform));
            var lines = texts.ConvertAll(t => t.text);
            lines.AddRange(GUI.s_Texts);
            return lines;
        }

        // Pointer click on the shown, interactable Selectable whose child text equals text (else contains it); topmost canvas first.
        public static bool Click(string text)
        {
            var candidates = new List<Selectable>();
            foreach (Selectable s in Selectable.allSelectablesArray)
                if (s.IsInteractableAndShown() && BlocksRaycasts(s.transform)) candidates.Add(s);
            candidates.Sort((a, b) => -Compare(a.transform, b.transform));
            for (int pass = 0; pass < 2; pass++)
                foreach (Selectable s in candidates)
                    foreach (TMP_Text t in s.GetComponentsInChildren<TMP_Text>())
                    {
                        string label = (t.text ?? "").Trim();
                        if (!t.isActiveAndEnabled || label.Length == 0 || !(pass == 0 ? label == text : label.Contains(text))) continue;
                        s.Select();
                        EventSystem es = EventSystem.current;
                        var rt = s.transform as RectTransform;
                        Rect r = rt != null ? rt.rect : default;
                        Vector3 p = s.transform.TransformPoint(new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f));
                        ExecuteEvents.Execute(s.gameObject, new PointerEventData(es) { position = new Vector2(p.x, p.y) }, ExecuteEvents.pointerClickHandler);
                        return true;
                    }
            return false;
        }

        // The enabled CanvasGroups on t and its parents.
        internal static IEnumerable<CanvasGroup> Groups(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) if (g.enabled) yield return g;
        }

        // The Canvas (the first one) on t and on each of its parents, nearest first.
        static IEnumerable<Canvas> Canvases(Transform t)
        {
            for (; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) yield return c; }
        }

        // Under an enabled Canvas (every Canvas above enabled) with a CanvasGroup alpha product above zero.
        internal static bool Shown(Transform t)
        {
            bool canvas = false;
            foreach (Canvas c in Canvases(t)) { if (!c.enabled) return false; canvas = true; }
            float alpha = 1f;
            foreach (CanvasGroup g in Groups(t)) alpha *= g.alpha;
            return canvas && alpha > 0f;
        }

        static bool BlocksRaycasts(Transform t)
        {
            foreach (CanvasGroup g in Groups(t)) if (!g.blocksRaycasts) return false;
            return true;
        }

        static int SortingOrder(Transform t)
        {
            int order = 0;
            foreach (Canvas c in Canvases(t)) order = c.sortingOrder;
            return order;
        }

        static int Compare(Transform a, Transform b)
        {
            int c = SortingOrder(a).CompareTo(SortingOrder(b));
            return c != 0 ? c : CompareHierarchy(a, b);
        }

        // Depth-first hierarchy order; roots in creation order.
        internal static int CompareHierarchy(Transform a, Transform b)
        {
            List<int> pa = Path(a), pb = Path(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++) if (pa[i] != pb[i]) return pa[i].CompareTo(pb[i]);
            return pa.Count.CompareTo(pb.Count);
        }

        static List<int> Path(Transform t)
        {
            var p = new List<int>();
            for (; t.parent != null; t = t.parent) p.Add(t.GetSiblingIndex());
            p.Add(t.gameObject.GetInstanceID());
            p.Reverse();
            return p;
        }
    }
}
