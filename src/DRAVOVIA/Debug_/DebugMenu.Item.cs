/*
 * Supplies the default step and text behaviour for a debug menu item of type T. move shifts a list
 * index or a numeric value by amount steps, clamped at both ends; toString applies the optional
 * format.
 */
using System;
using UnityEngine;

namespace DRAVOVIA.Debug_
{
    public partial class DebugMenu
    {
        public partial class Item<T>
        {
            // 既定の移動: リストがあればリストの中を、なければ step ずつ min～max の中を動かす
            private T move(int amount)
            {
                if (has_list)
                {
                    _index = Mathf.Clamp(_index + amount, _index_min, _index_max);
                    return _list[_index];
                }

                // The arithmetic runs in double and is converted back to T. For example, value 3,
                // step 2, amount -1, min 0 and max 10 give 1.
                double value = Convert.ToDouble(Value) + Convert.ToDouble(_step) * amount;
                value = Math.Clamp(value, Convert.ToDouble(_min), Convert.ToDouble(_max));
                return (T)Convert.ChangeType(value, typeof(T));
            }

            // 既定の文字列化: SetFormat の書式があれば使う
            private string toString(T value)
            {
                if (_format != null)
                {
                    return string.Format(_format, value);
                }
                return value?.ToString();
            }
        }
    }
}
