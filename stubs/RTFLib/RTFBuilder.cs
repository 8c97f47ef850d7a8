// Stand-in: part of the small replacement for the RTF library (no registry serves it).
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace RTF
{
    /// <summary>
    /// Builds an RTF document piece by piece. Size, face, colour and style apply to the text of the
    /// next Append or AppendFormat only; each piece is written as a group of its own.
    /// </summary>
    public class RTFBuilder
    {
        private readonly StringBuilder body = new StringBuilder();
        private readonly List<RTFFont> fonts = new List<RTFFont>();
        private readonly List<Color> colors = new List<Color>();

        private int? size;
        private RTFFont? font;
        private Color? color;
        private FontStyle style;

        public RTFBuilder FontSize(int points)
        {
            size = points;
            return this;
        }

        public RTFBuilder Font(RTFFont face)
        {
            font = face;
            return this;
        }

        public RTFBuilder ForeColor(Color foreColor)
        {
            color = foreColor;
            return this;
        }

        public RTFBuilder FontStyle(FontStyle fontStyle)
        {
            style = fontStyle;
            return this;
        }

        public RTFBuilder AppendFormat(string format, params object[] args)
        {
            return Append(string.Format(format, args));
        }

        public RTFBuilder Append(string text)
        {
            body.Append('{');

            if (font.HasValue)
            {
                if (!fonts.Contains(font.Value))
                    fonts.Add(font.Value);

                body.Append(@"\f").Append(fonts.IndexOf(font.Value));
            }

            if (size.HasValue)
                body.Append(@"\fs").Append(size.Value * 2);

            if (color.HasValue)
            {
                if (!colors.Contains(color.Value))
                    colors.Add(color.Value);

                // Entry 0 of the colour table is the default colour, so indices start at 1.
                body.Append(@"\cf").Append(colors.IndexOf(color.Value) + 1);
            }

            body.Append((style & System.Drawing.FontStyle.Bold) != 0 ? @"\b " : @"\b0 ");
            body.Append(text.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
            body.Append('}');

            size = null;
            font = null;
            color = null;
            style = System.Drawing.FontStyle.Regular;
            return this;
        }

        public override string ToString()
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl");

            for (int i = 0; i < fonts.Count; i++)
            {
                // "CourierNew" is written as the face name "Courier New".
                string face = Regex.Replace(fonts[i].ToString(), "(?<=[a-z])(?=[A-Z])", " ");
                rtf.Append(@"{\f").Append(i).Append(' ').Append(face).Append(";}");
            }

            rtf.Append(@"}{\colortbl ;");

            foreach (Color c in colors)
                rtf.AppendFormat(@"\red{0}\green{1}\blue{2};", c.R, c.G, c.B);

            return rtf.Append('}').Append(body).Append('}').ToString();
        }
    }
}
