/*
 * Drives the template library end to end with ExampleRouter as the data source. Nine items of the
 * static text, data text, character, data graphic and data shape kinds go on a 192x64 template.
 * The frame is rendered in edit mode and saved as a PNG, then rendered again with edit mode off
 * and saved again. The template is then written to template.bin and read back at the same size.
 * Each loaded item is printed through Describe, which hands the router to the data-bound kinds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welvanix.DisplayLink.Interfaces.DataInput;
using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates.Example
{
    /// <summary>
    /// Builds a template with every item kind, renders the edit view and the overlay into PNG files
    /// in the folder given as the argument, saves the template there, loads it back and prints each
    /// loaded item.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument, output goes to "out" under the working directory. CreateDirectory
            // does nothing if the folder already exists.
            string folder = args.Length > 0 ? args[0] : "out";
            Directory.CreateDirectory(folder);

            var router = new ExampleRouter();
            var template = new Template(192, 64) { Background = Color.Transparent, DataRouter = router };
            // chat is kept in a variable because it is also the only item passed to the edit-view
            // Render call. Its Rtf format matches what ExampleRouter reports for CHAT.
            var chat = new DataTextTemplateItem { Code = "CHAT", DataFormat = TemplateDataFormat.Rtf, FontName = "Arial", FontSize = 8, FontColor = Color.White, Left = 2, Top = 34, Width = 110, Height = 28 };

            template.Items.Add(new TextTemplateItem { FontName = "Arial", FontSize = 10, FontColor = Color.White, OutlineColor = Color.Black, TextToDraw = "HOME", Left = 2, Top = 2, Width = 44, Height = 16 });
            // Unlike the Arial items, this DisplayLink 5x7 item is given no FontSize.
            template.Items.Add(new TextTemplateItem { FontName = "DisplayLink 5x7", FontColor = Color.Yellow, FontUnderline = true, Alignment = ContentAlignment.MiddleCenter, TextToDraw = "GUEST", Left = 50, Top = 2, Width = 40, Height = 12 });
            template.Items.Add(new DataTextTemplateItem { SourceClass = "Scoreboard", Code = "SCORE", FontName = "Arial", FontSize = 10, FontColor = Color.Orange, Left = 2, Top = 18, Width = 40, Height = 14 });
            template.Items.Add(chat);
            template.Items.Add(new DataTextTemplateItem { SourceClass = "Scoreboard", Code = "CORE_QM", FontName = "Arial", FontSize = 8, FontColor = Color.LightGreen, Left = 116, Top = 48, Width = 74, Height = 14 });
            // ExampleRouter ignores its source argument, so Source = 1 changes no value in this
            // run.
            template.Items.Add(new CharacterTemplateItem { SourceClass = "Scoreboard", Code = "CLOCK", Source = 1, FontName = "Arial", FontSize = 12, FontColor = Color.Red, Left = 94, Top = 2, Width = 52, Height = 18 });
            template.Items.Add(new DataGraphicTemplateItem { SourceClass = "Scoreboard", Code = "LOGO", Left = 150, Top = 2, Width = 40, Height = 20 });
            // No Width is set. In the tests, a shape item has its Width before any render, for
            // example 32 for HomeFoulDots at Height 10.
            template.Items.Add(new DataShapeTemplateItem { SourceClass = "Scoreboard", Code = "HomeFoulDots", Height = 6, FontColor = Color.Red, BackgroundColor = Color.DarkRed, Left = 50, Top = 20 });
            // RepeatOffset 0 shows as [1] in its description, since the tests show repeats counted
            // from one.
            template.Items.Add(new DataShapeTemplateItem { SourceClass = "Scoreboard", Code = "PenaltyShot", Height = 6, Thickness = 1, FontColor = Color.Lime, BackgroundColor = Color.Gray, OutlineColor = Color.White, Left = 116, Top = 30, RepeatOffset = 0 });

            template.EditMode = true;
            // Edit mode is on, and chat is the only item in the list passed to Render.
            template.Render(new List<TemplateItem> { chat }, true, true);
            // Frame is written after each pass, so each PNG holds only the frame as it stood at
            // that save.
            template.Frame.Save(Path.Combine(folder, "edit.png"), ImageFormat.Png);

            template.EditMode = false;
            // The second pass draws through a Graphics opened on template.Frame itself. The using
            // block disposes it before the frame is saved.
            using (var g = System.Drawing.Graphics.FromImage(template.Frame))
            {
                template.Render(g, true);
            }
            template.Frame.Save(Path.Combine(folder, "overlay.png"), ImageFormat.Png);

            string file = Path.Combine(folder, "template.bin");
            template.SaveToFile(file);
            // Loading needs the width and height passed in again, here the same 192x64.
            Template loaded = Template.LoadFromFile(file, template.Width, template.Height);

            foreach (TemplateItem item in loaded.Items)
            {
                // For the HOME text this prints "Static Text at 2,2 44x16".
                Console.WriteLine("{0} at {1},{2} {3}x{4}", Describe(item, router), item.Left, item.Top, item.Width, item.Height);
            }

            Console.WriteLine("Wrote edit.png, overlay.png and template.bin to {0}", folder);
        }

        /// <summary>
        /// The switch picks the ToString(router) overload by runtime type. Any other item, such as
        /// TextTemplateItem, falls back to the plain ToString().
        /// </summary>
        private static string Describe(TemplateItem item, IDataRouter router)
        {
            switch (item)
            {
                case DataTextTemplateItem data: return data.ToString(router);
                case CharacterTemplateItem character: return character.ToString(router);
                case DataGraphicTemplateItem graphic: return graphic.ToString(router);
                case DataShapeTemplateItem shape: return shape.ToString(router);
                default: return item.ToString();
            }
        }
    }
}
