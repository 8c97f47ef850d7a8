/*
 * Serves the example's data items from a fixed in-memory table. For a code, the live value,
 * default and description are columns 0, 1 and 2 of its row. The bitmap and format answers are
 * each hard-wired to one code. Every method ignores sourceClass, source, index, repeatOffset and
 * options, so two items with the same code always get the same answer.
 */
using System.Collections.Generic;
using System.Drawing;
using Welvanix.DisplayLink.Interfaces.DataInput;
using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates.Example
{
    /// <summary>
    /// The caller's part: values, defaults and descriptions from an in-memory table, keyed by code.
    /// It has no licence, so it answers DemoMode.
    /// </summary>
    public class ExampleRouter : IDataRouter
    {
        /// <summary>
        /// Each row holds three strings. LOGO's null live value makes GetDataItemFromClass return
        /// null even though the code is known. Keys use the default ordinal comparer, so "score"
        /// finds no row.
        /// </summary>
        private readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>
        {
            // code: live value, default, description
            { "SCORE", new[] { "21½", "00", "Home score" } },
            { "CHAT", new[] { "Coach: well played @Team #win", "Coach: message", "Chat line" } },
            { "CORE_QM", new[] { "Next: 100m freestyle", "Queue message", "Queue message" } },
            { "CORE_QM_SCROLL", new[] { "True", "False", "Queue scrolling" } },
            { "CLOCK", new[] { "12:34", "00:00", "Game clock" } },
            { "LOGO", new[] { null, "Logo", "Home logo" } },
            { "HomeFoulDots", new[] { "2", "3", "Home fouls" } },
            { "PenaltyShot", new[] { "12100", "12100", "Penalty shots" } },
        };

        /// <summary>
        /// This same instance is returned on every LOGO request, so disposing it would break later
        /// draws.
        /// </summary>
        private readonly Bitmap logo = new Bitmap(32, 16);

        public ExampleRouter()
        {
            using (var g = System.Drawing.Graphics.FromImage(logo))
            {
                g.Clear(Color.DarkBlue);
                // On the 32x16 bitmap, an ellipse at x 8 with width 16 leaves 8 px on each side,
                // giving a centred 16x16 circle.
                g.FillEllipse(Brushes.Gold, 8, 0, 16, 16);
            }
        }

        public bool DemoMode => true;

        public string GetDataItemFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
        {
            // An unknown code gives null. A null code throws ArgumentNullException from the
            // dictionary lookup.
            return table.TryGetValue(code, out string[] row) ? row[0] : null;
        }

        public string GetDataItemDefaultFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
        {
            return table.TryGetValue(code, out string[] row) ? row[1] : null;
        }

        public Bitmap GetDataItemBitmapFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
        {
            return code == "LOGO" ? logo : null;
        }

        public TemplateDataFormat? GetDataItemFormatFromClass(string sourceClass, string code)
        {
            // Only CHAT is reported as Rtf. Every other code, known or not, gets null.
            return code == "CHAT" ? TemplateDataFormat.Rtf : (TemplateDataFormat?)null;
        }

        public string GetItemDescriptionFromClass(string sourceClass, string code)
        {
            // Unknown codes fall back to the code itself, so the description is never null for a
            // non-null code.
            return table.TryGetValue(code, out string[] row) ? row[2] : code;
        }
    }
}
