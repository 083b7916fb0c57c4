/*
 * Writes a value taken from a source object into a UI Text, but only when that value differs from
 * the one last written. Each Update runs the selector and compares the result with
 * EqualityComparer.Default. It formats and assigns the text only on a change. The format-string
 * constructor passes the value to string.Format as {0}.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class TextUpdater<TSource, TValue>
    {
        private Text _text;
        private Func<TValue, string> _formatter;
        private readonly Func<TSource, TValue> _func;

        private bool _inited;
        private TValue _cached;

        public TextUpdater(Text text, string format, Func<TSource, TValue> func)
            : this
                (
                    text,
                    value => StringFormat(format, value),
                    func
                )
        {
        }

        public TextUpdater(Text text, Func<TValue, string> formatter, Func<TSource, TValue> func)
        {
            _text = text;
            _formatter = formatter;
            _func = func;
        }

        private static string StringFormat(string format, TValue value)
        {
            return string.Format(format, value);
        }

        public void Update(TSource source)
        {
            TValue value = _func(source);
            // Without _inited, a first value equal to default(TValue), such as 0 or null, would
            // match the unset cache and never be written.
            if (_inited && System.Collections.Generic.EqualityComparer<TValue>.Default.Equals(value, _cached))
            {
                return;
            }

            DoUpdate(value);
        }

        private void DoUpdate(TValue value)
        {
            _inited = true;
            _cached = value;
            _text.text = _formatter(value);
        }
    }
}
