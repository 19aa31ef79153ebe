// Stands in for UQuery: Q/Query over an element and its descendants (the element first, then depth-first),
// matching type, name and USS classes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Q<VisualElement>(name, className);
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => e.Query<T>(name, className).First();
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => e.Query<T>(name, classes).First();

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className == null ? null : new[] { className }, null);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes, null);
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string[] classes;
        readonly Func<T, bool> where;

        internal UQueryBuilder(VisualElement root, string name, string[] classes, Func<T, bool> where)
        {
            this.root = root;
            this.name = name;
            this.classes = classes;
            this.where = where;
        }

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            Func<T, bool> before = where;
            return new UQueryBuilder<T>(root, name, classes, before == null ? selectorPredicate : e => before(e) && selectorPredicate(e));
        }

        /// <summary>
        /// The matches are collected here, once. Unity's UQueryState keeps the selection rules
        /// instead and runs them again on the current tree each time it is used.
        /// </summary>
        public UQueryState<T> Build() => new UQueryState<T>(ToList());
        public List<T> ToList() => new List<T>(All());

        public T First()
        {
            foreach (T e in All()) return e;
            return null;
        }

        public T AtIndex(int index)
        {
            foreach (T e in All())
                if (index-- == 0) return e;
            return null;
        }

        IEnumerable<T> All()
        {
            Stack<VisualElement> stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && Matches(t)) yield return t;
                for (int i = e.children.Count - 1; i >= 0; i--) stack.Push(e.children[i]);
            }
        }

        bool Matches(T e)
        {
            if (name != null && e.name != name) return false;
            if (classes != null)
                foreach (string c in classes)
                    if (c != null && !e.classes.Contains(c)) return false;
            return where == null || where(e);
        }
    }

    // A query's matches, taken when it was built, so the tree can change while they are enumerated.
    public struct UQueryState<T> : IEnumerable<T> where T : VisualElement
    {
        readonly List<T> matches;
        internal UQueryState(List<T> matches) { this.matches = matches; }
        public List<T>.Enumerator GetEnumerator() => matches.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => matches.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => matches.GetEnumerator();
    }
}
