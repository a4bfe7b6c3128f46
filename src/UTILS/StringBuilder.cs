/*
 * Wraps the system StringBuilder to build one log line in which every field is followed by a tab,
 * the last field included, so a record of n fields ends in a tab.
 */
using System;

namespace UTILS
{
    // Text in tab-separated fields, as the log's lines are written.
    public class StringBuilder
    {
        private readonly System.Text.StringBuilder _text;

        public StringBuilder()
        {
            _text = new System.Text.StringBuilder();
        }

        public StringBuilder(string text)
        {
            _text = new System.Text.StringBuilder(text);
        }

        public void Append(string text)
        {
            _text.Append(text);
        }

        public void AppendTabbedString(string text)
        {
            _text.Append(text);
            _text.Append('\t');
        }

        public void AppendTabbedDouble(double value)
        {
            // F2 gives two decimals: 1000 becomes "1000.00" and 3.14159 becomes "3.14".
            AppendTabbedString(value.ToString("F2"));
        }

        public void Clear()
        {
            _text.Clear();
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
