/*
 * Holds the Details panel's data as titled groups of label, value and optional max-value rows,
 * with null text turned into empty strings.
 */
using System.Collections.Generic;

namespace ComfortMagicBubbles.Ui
{
    // One titled block of the Details panel.
    internal sealed class DetailGroup
    {
        internal readonly string Title;
        internal readonly List<DetailRow> Rows = new List<DetailRow>();

        internal DetailGroup(string title)
        {
            Title = title ?? "";
        }

        /// <summary>
        /// Rows are appended in call order, and the new row is returned as well.
        /// </summary>
        internal DetailRow Add(string label, string value, string maxValue = "")
        {
            var row = new DetailRow(label, value, maxValue);
            Rows.Add(row);
            return row;
        }

        public override string ToString() => Title + " (" + Rows.Count + " rows)";
    }

    // One line of a block: label, value and, if any, the max-quality value.
    internal sealed class DetailRow
    {
        internal readonly string Label;
        internal readonly string Value;
        internal readonly string MaxValue;

        /// <summary>
        /// The constructor turns a null max into "", so an empty max counts as none.
        /// </summary>
        internal bool HasMax => MaxValue.Length > 0;

        internal DetailRow(string label, string value, string maxValue = "")
        {
            Label = label ?? "";
            Value = value ?? "";
            MaxValue = maxValue ?? "";
        }

        /// <summary>
        /// E.g. label "Range", value "12", max "15" gives "Range = 12 -&gt; 15"; without a max it
        /// stops at "Range = 12".
        /// </summary>
        public override string ToString() => Label + " = " + Value + (HasMax ? " -> " + MaxValue : "");
    }
}
