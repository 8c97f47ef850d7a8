// Stand-in: part of the small replacement for the RTF library (no registry serves it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace RTF
{
    /// <summary>
    /// Draws the RTF that RTFBuilder writes: font and colour tables, \f, \fs, \cf, \b, \b0 and
    /// escaped text. Other control words are skipped.
    /// </summary>
    public static class RtfTextDrawer
    {
        private static readonly Regex ControlWord = new Regex(@"\G([a-zA-Z]+)(-?\d+)? ?");

        private enum Destination
        {
            Text,
            FontTable,
            ColorTable
        }

        private struct State
        {
            public Destination Dest;
            public int? Font;
            public float? Size;
            public int? Color;
            public bool? Bold;
        }

        /// <summary>
        /// Draws the runs from the top left of rect, each in its own face, size, colour and
        /// boldness, wrapping at word ends to the rect's width. font and foreColor serve text with
        /// no setting of its own.
        /// </summary>
        public static void DrawRtfText(Graphics g, string rtf, Rectangle rect, Font font, Color foreColor, Color backColor)
        {
            var fonts = new Dictionary<int, string>();
            var colors = new List<Color>();
            var runs = new List<Tuple<string, State>>();
            var groups = new Stack<State>();
            var state = new State();
            var text = new StringBuilder();
            int tableFont = 0, red = 0, green = 0, blue = 0;
            bool colorSet = false;

            Action flush = () =>
            {
                if (text.Length > 0 && state.Dest == Destination.Text)
                    runs.Add(Tuple.Create(text.ToString(), state));

                text.Clear();
            };

            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];

                if (c == '{' || c == '}')
                {
                    flush();

                    if (c == '{')
                        groups.Push(state);
                    else
                        state = groups.Pop();
                }
                else if (c == '\\' && i + 1 < rtf.Length && @"\{}".IndexOf(rtf[i + 1]) >= 0)
                {
                    text.Append(rtf[++i]);
                }
                else if (c == '\\')
                {
                    Match m = ControlWord.Match(rtf, i + 1);
                    i += m.Length;
                    int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : -1;

                    flush();

                    switch (m.Groups[1].Value)
                    {
                        case "fonttbl": state.Dest = Destination.FontTable; break;
                        case "colortbl": state.Dest = Destination.ColorTable; break;
                        case "f":
                            if (state.Dest == Destination.FontTable)
                                tableFont = n;
                            else
                                state.Font = n;
                            break;
                        case "fs": state.Size = n / 2f; break;
                        case "cf": state.Color = n; break;
                        case "b": state.Bold = n != 0; break;
                        case "red": red = n; colorSet = true; break;
                        case "green": green = n; colorSet = true; break;
                        case "blue": blue = n; colorSet = true; break;
                    }
                }
                else if (c == ';' && state.Dest == Destination.FontTable)
                {
                    fonts[tableFont] = text.ToString().Trim();
                    text.Clear();
                }
                else if (c == ';' && state.Dest == Destination.ColorTable)
                {
                    // An entry with no values is the default colour.
                    colors.Add(colorSet ? Color.FromArgb(red, green, blue) : Color.Empty);
                    red = green = blue = 0;
                    colorSet = false;
                }
                else if (c != '\r' && c != '\n')
                {
                    text.Append(c);
                }
            }

            flush();

            float x = rect.Left, y = rect.Top, lineHeight = 0;

            using (var format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

                foreach (var run in runs)
                {
                    State s = run.Item2;
                    string face;

                    if (!s.Font.HasValue || !fonts.TryGetValue(s.Font.Value, out face))
                        face = font.FontFamily.Name;

                    FontStyle style = s.Bold.HasValue ? (s.Bold.Value ? FontStyle.Bold : FontStyle.Regular) : font.Style;
                    Color color = s.Color.HasValue && s.Color.Value < colors.Count && colors[s.Color.Value] != Color.Empty
                        ? colors[s.Color.Value] : foreColor;

                    using (var runFont = new Font(face, s.Size ?? font.Size, style))
                    using (var brush = new SolidBrush(color))
                    {
                        foreach (Match word in Regex.Matches(run.Item1, "[^ ]+ *| +"))
                        {
                            // A word that would pass the right edge starts a new line, unless it
                            // is the first on its line.
                            if (x > rect.Left && x + g.MeasureString(word.Value.TrimEnd(), runFont, PointF.Empty, format).Width > rect.Right)
                            {
                                x = rect.Left;
                                y += lineHeight;
                                lineHeight = 0;
                            }

                            g.DrawString(word.Value, runFont, brush, x, y, format);
                            x += g.MeasureString(word.Value, runFont, PointF.Empty, format).Width;
                            lineHeight = Math.Max(lineHeight, runFont.GetHeight(g));
                        }
                    }
                }
            }
        }
    }
}
