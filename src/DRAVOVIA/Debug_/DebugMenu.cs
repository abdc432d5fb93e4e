/*
 * Models a keyboard-driven debug menu as windows that hold pages of elements, with each element
 * holding one or more items. A Window routes input: MovePage and MoveElement move the cursor while
 * the current element is not entered, Enter enters or confirms an element, and MoveItem and
 * MoveValue act on the entered element's items. Elements report Enter, Decision and Cancel through
 * OnEvent and pass the same steps to their selected item. Item<T> keeps a value behind replaceable
 * getter, setter, move and formatting functions. A nested window takes over input from its parent
 * until it is closed.
 */
using DG;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRAVOVIA.Debug_
{
    public partial class DebugMenu
    {

        /// <summary>
        /// A single entry inside an Element. Base items are not Selectable by default, so entering
        /// an Element skips the label item its constructor creates.
        /// </summary>
        public class Item
        {
            public enum Events
            {
                Enter,
                Decision,
                Cancel
            }

            public Rect Rect;

            public string Text;
            /// <summary>
            /// When TextFunc is set, ToString uses it instead of Text, so the label is recomputed
            /// each time it is read.
            /// </summary>
            public Func<string> TextFunc;

            public Color Color = new Color(1,1,1,1);

            public float Width = 120;

            public bool Selectable;

            private Subject<Events> _on_event = new Subject<Events>();

            public IObservable<Events> OnEvent => _on_event;

            public void Enter()
            {
                _on_event.OnNext(Events.Enter);
            }

            public void Decision()
            {
                _on_event.OnNext(Events.Decision);
            }
            public void Cancel()
            {
                _on_event.OnNext(Events.Cancel);
            }

            public override string ToString()
            {
                return TextFunc?.Invoke() ?? Text;
            }

            /// <summary>
            /// Base items ignore value moves; subclasses override this to react to input routed
            /// through Element.MoveValue.
            /// </summary>
            public virtual void Move(int move) { }
        }

        /// <summary>
        /// An item whose value step is handed to the MoveFunc callback instead of acting on a
        /// stored value.
        /// </summary>
        public class MoveItem : Item
        {
            public Action<int> MoveFunc;

            public override void Move(int move)
            {
                MoveFunc(move);
            }
        }

        public partial class Item<T> : Item
        {
            /// <summary>
            /// SetFunc can replace each accessor. The defaults read and write _value, so Value can
            /// either own its data or proxy state held elsewhere.
            /// </summary>
            private Func<T> _get;
            private Func<T, T> _set;
            private Func<int, T> _move;
            private Func<T, string> _to_string;

            private T _value;
            private T _min;
            private T _max;
            private T _step;
            /// <summary>
            /// SetValue fills _min, _max and _step, while SetListValue and SetListIndex fill _list
            /// and the three index fields.
            /// </summary>
            private List<T> _list;
            private int _index;
            private int _index_min;
            private int _index_max;

            private string _format;

            public T Value
            {
                get => _get(); 
                set => _set(value);
            }

            private Subject<T> _on_value_changed = new Subject<T>();
            public IObservable<T> OnValueChanged => _on_value_changed;

            private bool has_list => _list != null;

            /// <summary>
            /// Typed items start out selectable and wired to their own default accessors, so they
            /// work without a SetFunc call.
            /// </summary>
            public Item()
            {
                Selectable = true;
                SetFunc();
            }

            /// <summary>
            /// Any null argument falls back to the item's own member, so calling SetFunc() with no
            /// arguments restores every default.
            /// </summary>
            public void SetFunc(Func<T> get = null, Func<T, T> set = null, Func<int, T> move = null, Func<T, string> to_string = null)
            {
                _get = get ?? this.get;
                _set = set ?? this.set;
                _move = move ?? this.move;
                _to_string = to_string ?? toString;
            }

            public void SetToStringFunc(Func<T, string> func)
            {
                _to_string = func;
            }

            public void SetValue(T v, T min, T max, T step)
            {
                Value = v;
                _min = min;
                _max = max;
                _step = step;
            }

            public void SetListValue(List<T> list, T v, T min, T max)
            {
                Value = v;
                _list = list;
                // IndexOf returns -1 for any of v, min or max that is not in the list.
                _index = list.IndexOf(v);
                _index_min = list.IndexOf(min);
                _index_max = list.IndexOf(max);
            }

            public void SetListIndex(List<T> list, int i, int min, int max)
            {
                // A null list leaves the item unchanged; otherwise i must be a valid index into
                // list.
                if (list == null) return;
                Value = list[i];
                _list = list;
                _index = i;
                _index_min = min;
                _index_max = max;
            }

            public void SetFormat(string format)
            {
                _format = format;
            }

            private T get()
            {
                return _value;
            }

            private T set(T v)
            {
                _value = v;
                return v;
            }

            public override string ToString()
            {
                return _to_string(Value);
            }

            /// <summary>
            /// Computes the new value with the move function and stores it through the setter.
            /// OnValueChanged fires only when the default equality comparer sees a difference, so a
            /// move that returns the same value emits nothing.
            /// </summary>
            public override void Move(int move)
            {
                var before = Value;
                var current = _move(move);
                Value = current;
                if (!EqualityComparer<T>.Default.Equals(before, current))
                {
                    _on_value_changed.OnNext(current);
                }
            }
        }

        /// <summary>
        /// A menu window made of Pages with a current PageIndex and ElementIndex, plus reactive
        /// Focus and IsOpen flags. It accepts input only while it is focused and has no open nested
        /// windows.
        /// </summary>
        public class Window
        {
            public string Title;
            public Rect Rect;
            public Vector2 Position
            {
                get => Rect.position;
                set => Rect.position = value;
            }
            public Vector2 Size
            { 
                get => Rect.size;
                set => Rect.size = value;
            }
            public bool PageVisible;

            public List<Page> Pages = new List<Page>();

            public IntReactiveProperty PageIndex = new IntReactiveProperty();
            public Page Page => Pages[PageIndex.Value];

            public IntReactiveProperty ElementIndex = new IntReactiveProperty();
            public Element Element => Page.Elements[ElementIndex.Value];

            public Element ElementByIdx(int idx)
            {
                return Page.Elements[idx];
            }

            public List<Window> NestedWindow = new List<Window>(8);
            public Window ParentWindow;

            public BoolReactiveProperty Focus { get; } = new BoolReactiveProperty();
            public BoolReactiveProperty IsOpen { get; } = new BoolReactiveProperty();
            /// <summary>
            /// CanPageMove and CanItemMove split focused input by whether the current element is
            /// entered: cursor navigation outside it, item editing inside it.
            /// </summary>
            public bool CanMove => Focus.Value && NestedWindow.Count == 0;
            public bool CanPageMove
            {
                get => CanMove && !Element.IsEnter.Value;
            }
            public bool CanItemMove
            {
                get => CanMove && Element.IsEnter.Value;
            }

            public Window()
            {
                // On every page change, including the value emitted when the subscription starts,
                // the element cursor is clamped into the new page's element range. The Where skips
                // this step while no pages exist.
                PageIndex.Where(_ => 0 < Pages.Count).Subscribe(_ =>
                {
                    ElementIndex.Value = Mathf.Clamp(ElementIndex.Value, 0, Page.Elements.Count - 1);
                });
            }

            /// <summary>
            /// Returns to the first page and element and resets every element, which cancels any
            /// entered item.
            /// </summary>
            public void ResetSelect()
            {
                PageIndex.Value = 0;
                ElementIndex.Value = 0;

                foreach (var p in Pages)
                {
                    foreach (var e in p.Elements)
                    {
                        e.Reset();
                    }
                }
            }

            public void ToggleOpenClose(bool focus=true)
            {
                OpenClose(!IsOpen.Value, focus);
            }

            public void OpenClose(bool open, bool focus=true)
            {
                if (open) Open(focus);
                else Close();
            }

            public void Open(bool focus = true)
            {
                IsOpen.Value = true;
                Focus.Value = focus;
            }

            /// <summary>
            /// Registers this window as a nested window of parent and copies parent's focus. While
            /// this window stays in parent.NestedWindow, parent.CanMove is false, so input comes
            /// here.
            /// </summary>
            public void Open(Window parent)
            {
                ParentWindow = parent;
                ParentWindow.NestedWindow.Add(this);
                Open(parent.Focus.Value);
            }

            public void Close()
            {
                // Each child's Close removes the child from this list through its ParentWindow, so
                // the loop ends once every nested window and its own children are closed.
                while (0 < NestedWindow.Count)
                {
                    NestedWindow[0].Close();
                }
                ParentWindow?.NestedWindow.Remove(this);
                ParentWindow = null;
                IsOpen.Value = false;
                Focus.Value = false;
                ResetSelect();
            }

            public void MovePage(int move)
            {
                if (!CanPageMove) return;

                // Adding Pages.Count keeps a negative move wrapping: with 3 pages, index 0 and
                // move -1, (0 + 3 - 1) % 3 = 2, which is the last page.
                var page = (PageIndex.Value + Pages.Count + move) % Pages.Count;
                PageIndex.Value = page;
            }

            public void MoveElement(int move)
            {
                // Element movement is also gated by CanPageMove, so the cursor stays in place
                // while an element is entered.
                if (!CanPageMove) return;

                var element = (ElementIndex.Value + Page.Elements.Count + move) % Page.Elements.Count;
                ElementIndex.Value = element;
            }

            public void MoveItem(int move)
            {
                if (!CanItemMove) return;

                Element.MoveItem(move);
            }

            public void MoveValue(int move)
            {
                if (!CanItemMove) return;

                Element.MoveValue(move);
            }

            public void Enter()
            {
                if (!CanMove) return;

                Element.Enter();
            }

            public void Cancel()
            {
                // Cancel first backs out of an entered element; it closes the window only when
                // nothing is entered.
                if (CanItemMove)
                {
                    Element.Cancel();
                    return;
                }
                Close();
            }

            /// <summary>
            /// One-based page counter, for example "2 / 5" on the second of five pages.
            /// </summary>
            public string PageText =>
                $"{PageIndex.Value + 1} / {Pages.Count}";
        }

        public class Page
        {
            public List<Element> Elements = new List<Element>();
        }

        /// <summary>
        /// A row in a page. It holds Items, an Index pointing at the selected one, and an IsEnter
        /// flag that is set while its items are being operated on.
        /// </summary>
        public class Element
        {
            public enum Events
            {
                Enter,
                Decision,
                Cancel
            }

            public Rect Rect;

            public BoolReactiveProperty IsEnter = new BoolReactiveProperty();

            private Subject<Events> _on_event = new Subject<Events>();

            public IObservable<Events> OnEvent => _on_event;

            public IntReactiveProperty Index = new IntReactiveProperty();
            public List<Item> Items = new List<Item>();
            public Item Select => Items[Index.Value];

            /// <summary>
            /// Both constructors add a non-selectable label item at index 0, so an element with no
            /// other items never enters and Enter only raises its event.
            /// </summary>
            public Element(string text, float width)
            {
                Items.Add(new Item() { Text = text, Width = width });
            }

            public Element(Func<string> text_func, float width)
            {
                Items.Add(new Item() { TextFunc = text_func, Width = width });
            }

            /// <summary>
            /// Cancels the selected item if the element is entered, but the element itself raises
            /// no Cancel event.
            /// </summary>
            public void Reset()
            {
                if (IsEnter.Value)
                {
                    Select.Cancel();
                }
                IsEnter.Value = false;
                Index.Value = 0;
            }

            public void Enter()
            {
                if (!IsEnter.Value)
                {
                    // Entering selects the first Selectable item. The Enter event fires even when
                    // no such item exists, and in that case IsEnter stays false.
                    var idx = Items.FindIndex(x => x.Selectable);
                    if(0 <= idx)
                    {
                        Items[idx].Enter();
                        Index.Value = idx;
                        IsEnter.Value = true;
                    }
                    _on_event.OnNext(Events.Enter);
                }
                else
                {
                    // A second Enter while entered confirms the selected item and leaves the
                    // entered state.
                    Select.Decision();
                    IsEnter.Value = false;
                    _on_event.OnNext(Events.Decision);
                }
            }

            public void Cancel()
            {
                if(IsEnter.Value)
                {
                    Select.Cancel();
                    Index.Value = 0;
                    IsEnter.Value = false;
                    _on_event.OnNext(Events.Cancel);
                }
            }

            private static Item NoneItem = new Item();

            public void MoveItem(int move)
            {
                if (!IsEnter.Value) return;

                // Cycles only among selectable items. With Items [label, A, B] and A selected,
                // move 1 gives (0 + 1 + 2) % 2 = 1, which selects B at Items index 2.
                var items = Items.Where(x => x.Selectable).ToList();
                int count = items.Count;
                int idx = (items.IndexOf(Select) + move + count) % count;
                Index.Value = Items.IndexOf(items[idx]);
            }

            public void MoveValue(int move)
            {
                if (!IsEnter.Value) return;

                Select.Move(move);
            }

            /// <summary>
            /// Overwrites item texts by position, starting with the label item at index 0.
            /// </summary>
            public void SetItemText(params string[] texts)
            {
                for (var i = 0; i < texts.Length; ++i)
                {
                    Items[i].Text = texts[i];
                }
            }
        }


    }
}
