using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using KydlCore.Ui;

namespace ComfortMagicBubbles.Ui
{
    // The Details panel. Section headers, then a table per group, label then
    // value. No Details header, no close button - it goes with the other panels.
    internal static class DetailsView
    {
        // Column widths.
        private const float LabelWidth = 210f;
        /// <summary>
        /// Both value columns use this width, so headers and values line up: 210 + 140 + 140 = 490.
        /// </summary>
        private const float ValueWidth = 140f;
        // Label and value; a group with any max value also gets a max column,
        // with a header naming both value columns.
        internal static VisualElement Build(IList<DetailGroup> groups, string qualityHeader, string maxQualityHeader)
        {
            var view = new VisualElement { name = "kydl-details" };
            view.style.flexShrink = 0f;
            int rows = 0;
            if (groups != null) foreach (var g in groups)
            {
                view.Add(UiControls.Heading(g.Title));
                bool twoColumns = false;
                // One row with a max value is enough to give the whole group the header.
                foreach (var r in g.Rows) if (r.HasMax) { twoColumns = true; break; }
                if (twoColumns) view.Add(ColumnHeader(qualityHeader, maxQualityHeader));
                foreach (var row in g.Rows)
                {
                    view.Add(StatRow(row, twoColumns));
                    rows++;
                }
            }
            UiLog.Verbose("DetailsView: " + (groups != null ? groups.Count : 0) + " group(s), " + rows + " row(s)");
            return view;
        }

        private static VisualElement ColumnHeader(string q, string max)
        {
            var r = RowBox();
            // The empty first cell keeps both header names above the value columns.
            r.Add(Cell("", LabelWidth, UiKit.TextDim, 18f));
            r.Add(Cell(q ?? "", ValueWidth, UiKit.TextDim, 18f));
            r.Add(Cell(max ?? "", ValueWidth, UiKit.TextDim, 18f));
            return r;
        }

        private static VisualElement StatRow(DetailRow row, bool blockHasMax)
        {
            var r = RowBox();
            r.Add(Cell(row.Label, LabelWidth, UiKit.TextDim, 22f));
            // A row with a max value gets the fixed value width, so the
            // columns line up; otherwise the value takes what is left.
            r.Add(Cell(row.Value, blockHasMax && row.HasMax ? ValueWidth : -1f, UiKit.Text, 22f));
            if (blockHasMax && row.HasMax) r.Add(Cell(row.MaxValue, ValueWidth, UiKit.Gold, 22f));
            return r;
        }

        private static VisualElement RowBox()
        {
            // FlexStart keeps cells top-aligned when one wraps onto more lines.
            return new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row, alignItems = Align.FlexStart,
                    flexShrink = 0f, marginTop = 2f, marginBottom = 2f
                }
            };
        }

        // A cell. width >= 0 fixes the column width and lines the rows up; a
        // negative width makes the cell take what is left.
        private static Label Cell(string content, float width, Color color, float size)
        {
            var l = UiKit.Label(content, size, color);
            // Long text wraps inside a fixed width instead of running into the next column.
            l.style.whiteSpace = WhiteSpace.Normal;
            if (width >= 0f)
            {
                l.style.width = width; l.style.flexShrink = 0f;
            }
            else
            {
                l.style.flexGrow = 1f; l.style.flexShrink = 1f;
            }
            return l;
        }
    }
}
