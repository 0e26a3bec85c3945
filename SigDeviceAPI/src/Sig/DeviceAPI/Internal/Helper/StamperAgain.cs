/*
 * Renders a small HTML-like markup string as text on a display-sized bitmap. The markup is parsed
 * with HtmlAgilityPack and walked recursively; b, i and u/ul tags choose a font style, br starts a
 * new line, and each text node advances the x position by its measured width. The same walker
 * serves both measuring and drawing through callbacks, so layout in both passes matches. StampText
 * first shrinks the font one unit at a time until the measured text fits the text area, then draws
 * it at the area's upper-left corner.
 */
using HtmlAgilityPack;
using System;
using System.Drawing;
using static System.Drawing.StringTrimming;
using static System.Drawing.StringFormatFlags;
using static System.Drawing.FontStyle;

namespace Sig.DeviceAPI.Internal.Helper
{
    internal static class StamperAgain
    {
        /// <summary>
        /// The tag's style replaces the incoming style rather than adding to it, so italic inside
        /// bold comes out italic only; other tag names keep the font unchanged.
        /// </summary>
        private static Font GetChildFont(Font font, string nodeName)
        {
            Font returnFont = font;
            if (nodeName == "b")
            {
                returnFont = new Font(font, FontStyle.Bold);
            }
            else if (nodeName == "i")
            {
                returnFont = new Font(font, FontStyle.Italic);
            }
            else if (nodeName == "ul" || nodeName == "u")
            {
                returnFont = new Font(font, FontStyle.Underline);
            }
            return returnFont;
        }

        /// <summary>
        /// Depth-first walk that returns the position after this node and all its following
        /// siblings: children are walked first, and their end position becomes the siblings' start.
        /// A child font applies only to the subtree; siblings continue with the parent's font.
        /// </summary>
        private static PointF WalkNodes(HtmlNode node, Font font, PointF position, Func<Font, PointF, PointF> breakFunc,
                                        Func<Font, string, PointF, PointF> textFunc)
        {
            if (node == null)
            {
                return position;
            }

            switch (node.NodeType)
            {
                case HtmlNodeType.Document:
                    return WalkNodes(node.NextSibling, font,
                                     WalkNodes(node.FirstChild, font, position, breakFunc, textFunc), breakFunc, textFunc);

                case HtmlNodeType.Element:
                    if ("br" == node.Name)
                    {
                        // Moves to the next line before walking any children and siblings of the
                        // br.
                        position = breakFunc(font, position);
                        return WalkNodes(node.NextSibling, font,
                                         WalkNodes(node.FirstChild, font, position, breakFunc, textFunc), breakFunc, textFunc);
                    }
                    else
                    {
                        Font childFont = GetChildFont(font, node.Name);
                        return WalkNodes(node.NextSibling, font,
                                       WalkNodes(node.FirstChild, childFont, position, breakFunc, textFunc), breakFunc, textFunc);
                    }

                case HtmlNodeType.Text:
                    // Text is laid out with whatever font the enclosing tags produced.
                    position = textFunc(font, node.InnerText, position);
                    return WalkNodes(node.NextSibling, font,
                                     WalkNodes(node.FirstChild, font, position, breakFunc, textFunc), breakFunc, textFunc);

                case HtmlNodeType.Comment:
                    return position;

                default:
                    return position;
            }
        }

        /// <summary>
        /// Resets X to fromLeft and moves Y down by the current font's line height, e.g. height 20
        /// turns (130,0) into (fromLeft,20).
        /// </summary>
        private static Func<Font, PointF, PointF> GetBreakFunction(float fromLeft)
        {
            return (Font font, PointF position) =>
            {
                position.X = fromLeft;
                position.Y += font.GetHeight();
                return position;
            };
        }

        /// <summary>
        /// Runs the walker without drawing and tracks the furthest right edge and lowest bottom
        /// edge reached. Example: "ab" measuring 30×15, a br at height 15, then "c" measuring 10×15
        /// yields 30×30.
        /// </summary>
        private static SizeF CalcSize(Graphics g, Font font, float fromLeft, HtmlDocument htmlDocument)
        {
            var startPos = new PointF(0, 0);
            var dummyPos = startPos;
            var maxPos = dummyPos;

            WalkNodes(htmlDocument.DocumentNode, font, dummyPos, GetBreakFunction(fromLeft),
                (measureFont, text, position) =>
                {
                    var measuredText = g.MeasureString(text, measureFont);
                    position.X += measuredText.Width;
                    maxPos.X = Math.Max(maxPos.X, position.X);
                    maxPos.Y = Math.Max(maxPos.Y, position.Y + measuredText.Height);
                    return position;
                });

            // With the start at the origin the Abs calls just return maxPos.
            return new SizeF(Math.Abs(maxPos.X - startPos.X), Math.Abs(maxPos.Y - startPos.Y));
        }

        /// <summary>
        /// Draws each text run at the current position, then advances X by its measured width,
        /// matching the advance used by CalcSize.
        /// </summary>
        private static void RenderText(Graphics g, Font font, Brush brush, HtmlDocument htmlDocument, PointF startPos)
        {
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;


            WalkNodes(htmlDocument.DocumentNode, font, startPos, GetBreakFunction(startPos.X),
                (fnt, text, position) =>
                {
                    g.DrawString(text, fnt, brush, position);
                    var measuredText = g.MeasureString(text, fnt);
                    position.X += measuredText.Width;
                    return position;
                });
        }


        /// <summary>
        /// Recursively tries one unit smaller, keeping family, style and unit, until the measured
        /// size fits in both dimensions or the size reaches 6 or less; e.g. a 12pt text too wide at
        /// 12 and 11 but fitting at 10 returns a 10pt font.
        /// </summary>
        private static Font FittingFontSize(Graphics g, Font font, HtmlDocument htmlDocument, SizeF maxSize)
        {
            if (font.Size <= 6) // eine sehr kleine Schrift ist immer ausreichend
            {
                return font;
            }
            // Measures from X 0 with line breaks returning to 0, so only the text's own extent is
            // compared against maxSize.
            var sizeWithCurrentFontSize = CalcSize(g, font, 0, htmlDocument);
            if (sizeWithCurrentFontSize.Width <= maxSize.Width && sizeWithCurrentFontSize.Height <= maxSize.Height)
            {
                return font;
            }

            var smallerFont = new Font(font.FontFamily, (float)(font.Size - 1), font.Style, font.Unit);
            return FittingFontSize(g, smallerFont, htmlDocument, maxSize);
        }

        private static SizeF GetLowerThreeQuarters(int width, int height)
        {
            // Keeps the width and applies integer division to the height before conversion, e.g.
            // 101 becomes 75.
            return new SizeF(width, height * 3 / 4);
        }

        // and here we stamp
        internal static Bitmap StampText((int display_width, int display_height) displaySize,
                                       (double upper_left_y, double upper_left_x, double width, double height) textArea,
                                       string htmlText, Font font, Brush brush, Color backgroundColor)
        {
            // The textArea tuple lists y before x; startPos below swaps them into (x, y).
            HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(htmlText);

            Bitmap bitmapDisplay = new Bitmap(displaySize.display_width, displaySize.display_height);

            using (Graphics gDisplay = Graphics.FromImage(bitmapDisplay))
            {
                gDisplay.Clear(backgroundColor);

                PointF startPos = new PointF((float)textArea.upper_left_x, (float)textArea.upper_left_y);
                SizeF textAreaSize = new SizeF((float)textArea.width, (float)textArea.height);

                Font fittingFont = FittingFontSize(gDisplay, font, htmlDocument, textAreaSize);
                CalcSize(gDisplay, fittingFont, startPos.X, htmlDocument);
                RenderText(gDisplay, fittingFont, brush, htmlDocument, startPos);
            }
            // The Graphics is disposed on leaving the using; the bitmap is returned to the caller.
            return bitmapDisplay;
        }
    }
}
