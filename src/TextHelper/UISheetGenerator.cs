/*
 * Builds the Xamarin.Forms views for one calendar day from HTML fragments and plain strings.
 * GetViewList is the entry point. It stacks scripture paragraphs, a tappable reference line, a
 * title or spacer, the body text boxes and an optional daily-reading line. HTML is parsed by
 * GetDocumentFromHtml, where br tags become newline text nodes. Each top-level body child is then
 * mapped by tag to a BoxTyp and rendered by GetBoxView, which uses GetFormattedString to turn
 * inline children into styled spans and split out Bible references as tappable spans. Every style,
 * colour and font size is read by key from Application.Current.Resources, so those keys must exist
 * before any method here runs.
 */
using FFImageLoading.Forms;
using DalneNia.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System;
using DalneNia.Services;
using System.Linq;
using ColorThiefDotNet.Forms;
using AngleSharp.Html.Parser;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;

namespace DalneNia.TextHelper
{
    public static class UISheetGenerator
    {
        /// <summary>
        /// Because this is async void, GetBoxView returns before the colour is known, and the
        /// label's theme colour is set later when extraction finishes. Any failure is swallowed, so
        /// the label keeps the colour from its style.
        /// </summary>
        public static async void SetTextColorFromImage(Label label, ImageSource imageSource) {
            try {
                var color = await CrossColorThief.Current.GetColor(imageSource, 30, true);
                // The dominant colour is converted through a hex string into a Xamarin.Forms
                // Color. Saturation is then forced to full, with luminosity 0.23 for the light
                // theme (dark text on a light background) and 0.8 for the dark theme.
                Color lightColor = Color.FromHex(color.Color.ToHexString()).WithSaturation(1).WithLuminosity(0.23);
                Color darkColor = Color.FromHex(color.Color.ToHexString()).WithSaturation(1).WithLuminosity(0.8);
                label.SetAppThemeColor(Label.TextColorProperty, lightColor, darkColor);
            }
            catch (Exception) {

            }
        }

        private static readonly string Font = Device.RuntimePlatform == "iOS" ? "Avenir" : "sans-serif";

        private static readonly string FontScripture = Device.RuntimePlatform == "iOS" ? "AvenirNextCondensed" : "sans-serif-condensed";

        /// <summary>
        /// On iOS the font is named by its family; on Android it is given as asset file name, then
        /// '#', then family name.
        /// </summary>
        public static readonly string IconFont = Device.RuntimePlatform == "iOS" ? "Font Awesome 5 Free" : "fa-solid-900.ttf#Font Awesome 5 Free Solid";

        /// <summary>
        /// Horizontal inset shared by every box and by the info grid: 15 on phones, 60 on any other
        /// idiom.
        /// </summary>
        private static readonly int DefaultPadding = Device.Idiom == TargetIdiom.Phone ? 15 : 60;

        /// <summary>
        /// Works in two passes. The first flattens the node's direct children into spans. The
        /// second rescans each span for Bible verse matches and splits it so each match becomes its
        /// own tappable span.
        /// </summary>
        public static FormattedString GetFormattedString(INode node, bool isScripture = false) {
            var formattedText = new FormattedString();
            Style textStyle;
            if (isScripture) {
                textStyle = (Style)Application.Current.Resources["GlobalSpanSheetScripture"];
            }
            else {
                textStyle = (Style)Application.Current.Resources["GlobalSpanSheetText"];
            }
            foreach (var item in node.ChildNodes) {
                if (item.NodeName == "#text") {
                    formattedText.Spans.Add(new Span { Text = item.TextContent, FontAttributes = FontAttributes.None, Style = textStyle });
                }
                else if (item.NodeName == "I") {
                    formattedText.Spans.Add(new Span { Text = item.TextContent, FontAttributes = FontAttributes.Italic, Style = textStyle });
                }
                else if (item.NodeName == "B") {
                    formattedText.Spans.Add(new Span { Text = item.TextContent, FontAttributes = FontAttributes.Bold, Style = textStyle });
                }
                else if (item.NodeName == "LI" || item.NodeName == "OL") {
                    // Trimming writes back into the DOM node, so the parsed document is changed as
                    // well as the span.
                    if (item.TextContent != null) item.TextContent = item.TextContent.Trim();
                    // Each list item is framed by newline spans, so two consecutive items are
                    // separated by two line breaks.
                    formattedText.Spans.Add(new Span { Text = Environment.NewLine, FontAttributes = FontAttributes.None, Style = textStyle });
                    formattedText.Spans.Add(new Span { Text = item.TextContent, FontAttributes = FontAttributes.None, Style = textStyle });
                    formattedText.Spans.Add(new Span { Text = Environment.NewLine, FontAttributes = FontAttributes.None, Style = textStyle });
                }

            } 
            int count = formattedText.Spans.Count();
            var newFormattedText = new FormattedString();
            for (int i = 0; i < count; i++) {
                // Matching runs on one span at a time, so a reference split across differently
                // formatted spans is not recognised.
                MatchCollection verse_match = Regex.Matches(formattedText.Spans[i].Text, BibleBook.GetBibleVersePattern());
                var start = 0;
                var n = verse_match.Count();
                if (n > 0) {
                    for (int j = 0; j < n; j++) {
                        var index = verse_match[j].Index;
                        // Text between the previous match end and this match. It can be empty when
                        // a match starts the span or two matches are adjacent. Example: in a
                        // 30-character span with matches at 5 (length 8) and 20 (length 6), the
                        // pieces are [0,5), match, [13,20), match, then [26,30).
                        var textBefore = new Span { Text = formattedText.Spans[i].Text.Substring(start, index - start), Style = formattedText.Spans[i].Style, TextDecorations = formattedText.Spans[i].TextDecorations, TextColor = formattedText.Spans[i].TextColor, FontAttributes = formattedText.Spans[i].FontAttributes};
                        newFormattedText.Spans.Add(textBefore);
                        start = index + verse_match[j].Value.Length;

                        // The reference takes the reference style instead of the text style and
                        // drops TextColor, but keeps decorations and bold/italic so emphasis
                        // carries over.
                        var referenceSpan = new Span { Text = verse_match[j].Value, Style = (Style)Application.Current.Resources["GlobalSpanSheetTextReference"], TextDecorations = formattedText.Spans[i].TextDecorations, FontAttributes = formattedText.Spans[i].FontAttributes };
                        referenceSpan.GestureRecognizers.Add(GetReferenceSpanAction(verse_match[j].Value));
                        newFormattedText.Spans.Add(referenceSpan);

                        // The tail after the last match is added only once, after the final match
                        // has been handled.
                        if (j == n - 1) {
                            var textAfter = new Span { Text = formattedText.Spans[i].Text.Substring(start, formattedText.Spans[i].Text.Length - start), Style = formattedText.Spans[i].Style, TextDecorations = formattedText.Spans[i].TextDecorations, TextColor = formattedText.Spans[i].TextColor, FontAttributes = formattedText.Spans[i].FontAttributes };
                            newFormattedText.Spans.Add(textAfter);
                        }
                    }
                }
                else {
                    // Spans without a match are moved as-is into the new string rather than
                    // copied.
                    newFormattedText.Spans.Add(formattedText.Spans[i]);
                }
            }
            return newFormattedText;
        }

        /// <summary>
        /// Selects the style, padding and content handling that GetBoxView applies to one block.
        /// </summary>
        public enum BoxTyp
        {
            Scripture,
            Reference,
            Title,
            PText,
            DailyReading,
            UlList,
            Quote
        }

        /// <summary>
        /// Wraps one Label in a padded ContentView. When a DOM node is given, the label gets
        /// formatted spans; otherwise it shows the plain text. The text is also set as the
        /// wrapper's BindingContext.
        /// </summary>
        public static View GetBoxView(string text, BoxTyp boxTyp, INode node = null, ImageSource imageSource = null) {
            var contentView = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(DefaultPadding, 0, DefaultPadding, 0) };
            contentView.BindingContext = text;
            var newLabel = new Label {VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            switch (boxTyp) {
                case BoxTyp.Scripture:
                    newLabel.Style = (Style)Application.Current.Resources["GlobalLabelSheetScripture"];
                    if (imageSource != null) {
                        // Started before the text is filled in. The colour applies whenever
                        // extraction completes, independent of the rest of this method.
                        SetTextColorFromImage(newLabel, imageSource);
                    }
                    newLabel.LineBreakMode = LineBreakMode.WordWrap;
                    if (node != null) {
                        newLabel.FormattedText = GetFormattedString(node, true);
                    }
                    else {
                        newLabel.Text = text;
                    }
                    break;
                case BoxTyp.Reference:
                    newLabel.HorizontalTextAlignment = TextAlignment.End;
                    var formattedText = new FormattedString();
                    // An icon glyph in the ref-icon style prefixes the list of references.
                    formattedText.Spans.Add(new Span { Text = "\uF518 ", Style = (Style)Application.Current.Resources["GlobalSpanSheetRefIcon"] });
                    // Only the verse matches from the text are shown, separated by "; ". If
                    // nothing matches, the line shows only the icon.
                    var spans = GetClickableReferenceSpans(text, "; ");
                    foreach (var refSpan in spans) {
                        formattedText.Spans.Add(refSpan);
                    }
                    newLabel.FormattedText = formattedText;
                    break;
                case BoxTyp.Title:
                    newLabel.Style = (Style)Application.Current.Resources["GlobalLabelSheetTitle"];
                    newLabel.HorizontalTextAlignment = TextAlignment.Start;
                    // Removes anything between angle brackets, non-greedy, so "<b>Titel</b>"
                    // becomes "Titel".
                    newLabel.Text = Regex.Replace(text, @"<.*?>", string.Empty);
                    contentView.Padding = new Thickness(DefaultPadding, 10, DefaultPadding, 10);
                    break;
                case BoxTyp.PText:
                    newLabel.Style = (Style)Application.Current.Resources["GlobalLabelSheetText"];
                    if (node != null) {
                        newLabel.FormattedText = GetFormattedString(node);
                    }
                    else {
                        newLabel.Text = text;
                    }
                    break;
                case BoxTyp.UlList:
                    newLabel.Style = (Style)Application.Current.Resources["GlobalLabelSheetText"];
                    newLabel.LineBreakMode = LineBreakMode.WordWrap;
                    contentView.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)Application.Current.Resources["GlobalColorListBgLight"], (Color)Application.Current.Resources["GlobalColorListBgDark"]);
                    // Lists get 15 extra left indent, and a 10-unit margin above and below sets
                    // the tinted background apart from the surrounding boxes.
                    contentView.Padding = new Thickness(DefaultPadding + 15, 10, DefaultPadding, 10);
                    contentView.Margin = new Thickness(0, 10, 0, 10);
                    if (node != null) {
                        newLabel.FormattedText = GetFormattedString(node);
                    }
                    else {
                        newLabel.Text = text;
                    }
                    break;
                case BoxTyp.Quote:
                    newLabel.Style = (Style)Application.Current.Resources["GlobalLabelSheetQuote"];
                    newLabel.LineBreakMode = LineBreakMode.WordWrap;
                    // The left side is indented by 15 more than the default, while the right
                    // padding is a fixed 15 whatever the idiom.
                    contentView.Padding = new Thickness(DefaultPadding + 15, 0, 15, 0);
                    if (node != null) {
                        newLabel.FormattedText = GetFormattedString(node);
                    }
                    else {
                        newLabel.Text = text;
                    }
                    break;
                case BoxTyp.DailyReading:
                    newLabel.HorizontalTextAlignment = TextAlignment.Center;
                    var dailyReadingFormattedText = new FormattedString();
                    dailyReadingFormattedText.Spans.Add(new Span { Text = "\uF274 ", Style = (Style)Application.Current.Resources["GlobalSpanSheetRefIcon"] });
                    // Same as the reference line, but with a different icon and a middle-dot
                    // separator.
                    spans = GetClickableReferenceSpans(text, " · ");
                    foreach (var refSpan in spans) {
                        dailyReadingFormattedText.Spans.Add(refSpan);
                    }
                    newLabel.FormattedText = dailyReadingFormattedText;
                    contentView.Padding = new Thickness(DefaultPadding, 10, DefaultPadding, 10);
                    break;
                // Any other value leaves an empty, unstyled label in the wrapper.
                default:
                    break;
            }
            contentView.Content = newLabel;
            return contentView;
        }

        /// <summary>
        /// Builds one tappable span per verse match and a delimiter span only between matches. Text
        /// outside the matches is dropped. Example: three matches produce five spans (verse, del,
        /// verse, del, verse); no match produces an empty list.
        /// </summary>
        public static List<Xamarin.Forms.Span> GetClickableReferenceSpans(string reference, string del) {
            var spans = new List<Xamarin.Forms.Span>();
            MatchCollection verses = Regex.Matches(reference, BibleBook.GetBibleVersePattern());
            for (int i = 0; i < verses.Count(); i++) {
                if (i > 0) {
                    var dotSpan = new Span { Text = del, Style = (Style)Application.Current.Resources["GlobalSpanSheetRefText"] };
                    spans.Add(dotSpan);
                }
                String verse = verses[i].ToString();
                var newSpan = new Span { Text = verse, Style = (Style)Application.Current.Resources["GlobalSpanSheetRefText"] };
                newSpan.GestureRecognizers.Add(GetReferenceSpanAction(verse));
                spans.Add(newSpan);
            }
            return spans;
        }

        /// <summary>
        /// Each recognizer captures its own reference string. A single tap awaits
        /// FunctionsService.OpenBibleAsync with that reference.
        /// </summary>
        public static TapGestureRecognizer GetReferenceSpanAction(string reference) {
            var tapGestureRecognizer = new TapGestureRecognizer {
                NumberOfTapsRequired = 1
            };
            tapGestureRecognizer.Tapped += async (sender, e) => {
                await FunctionsService.OpenBibleAsync(reference);
            };
            return tapGestureRecognizer;
        }

        /// <summary>
        /// Returns the parsed document with every br element replaced by a newline text node.
        /// GetFormattedString then shows these as line breaks through its "#text" branch.
        /// </summary>
        public static IHtmlDocument GetDocumentFromHtml(string html) {
            var parser = new HtmlParser();
            var document = parser.ParseDocument(html);
            // The matches are copied into a list before any replacement, so changing the tree does
            // not disturb the enumeration of document.All.
            IEnumerable<IElement> brTags = document.All.Where(m => {
                return m.LocalName == "br";
            }).ToList();
            foreach (var brTag in brTags) {
                var replacement = document.CreateTextNode(Environment.NewLine);
                brTag.Replace(replacement);
            }
            return document;
        }

        /// <summary>
        /// Only top-level P, BLOCKQUOTE, UL and OL children of the body become boxes. Headings,
        /// bare text and other top-level nodes are skipped. Both list kinds render as a UlList box.
        /// </summary>
        public static List<View> GetTextBoxViews(string html) {
            var pViews = new List<View>();
            var document = GetDocumentFromHtml(html);
            foreach (var pElement in document.Body.ChildNodes) {
                if (pElement.NodeName == "P") {
                    pViews.Add(GetBoxView(pElement.TextContent, BoxTyp.PText, pElement));
                }
                else if (pElement.NodeName == "BLOCKQUOTE") {
                    pViews.Add(GetBoxView(pElement.TextContent, BoxTyp.Quote, pElement));
                }
                else if (pElement.NodeName == "UL" || pElement.NodeName == "OL") {
                    pViews.Add(GetBoxView(pElement.TextContent, BoxTyp.UlList, pElement));
                }
            }
            return pViews;
        }

        /// <summary>
        /// One scripture box per top-level paragraph. Every box receives the same image, so colour
        /// extraction runs once per paragraph.
        /// </summary>
        public static List<View> GetScriptureBoxViews(string html, ImageSource imageSource = null) {
            var pViews = new List<View>();
            var document = GetDocumentFromHtml(html);
            foreach (var pElement in document.Body.ChildNodes) {
                if (pElement.NodeName == "P") {
                    pViews.Add(GetBoxView(pElement.TextContent, BoxTyp.Scripture, pElement, imageSource));
                }
            }
            return pViews;
        }

        /// <summary>
        /// An empty wrapper whose top padding creates a vertical gap of the given height.
        /// </summary>
        public static View GetSpaceView(int height) {
            var contentView = new ContentView { Padding = new Thickness(DefaultPadding, height, DefaultPadding, 0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            return contentView;
        }

        /// <summary>
        /// Builds a German relative-year phrase from a signed year offset: positive values are
        /// past, negative values are future. Examples: 3 gives "Vor 3 Jahren", 1 gives "Letztes
        /// Jahr", 0 gives "Heute", -4 gives "In 4 Jahren".
        /// </summary>
        public static string GetYearsAgoString(int years) {
            string yearsAgoString;
            if (years > 1) {
                yearsAgoString = $"Vor {years} Jahren";
            }
            else if (years == 1) {
                yearsAgoString = "Letztes Jahr";
            }
            else if (years == 0) {
                yearsAgoString = "Heute";
            }
            else if (years == -1) {
                yearsAgoString = "Nächstes Jahr";
            }
            else if (years < -1) {
                yearsAgoString = $"In {-years} Jahren";
            }
            else {
                yearsAgoString = string.Empty;
            }
            return yearsAgoString;
        }

        /// <summary>
        /// Builds a one-row grid of fixed height with columns weighted 0.2/0.6/0.2, which gives
        /// 20%, 60% and 20% of the width. The bottom margin is DefaultPadding minus 5.
        /// </summary>
        public static Grid GetInfoView(string title, int yearsAgo, View actionView, CachedImage bgImage, Calendar calendar, int height) {

            // These resources are unboxed as double, so they must be stored as doubles.
            var normalFontSize = (double)Xamarin.Forms.Application.Current.Resources["GlobalFontSizeText"];
            var largeFontSize = (double)Xamarin.Forms.Application.Current.Resources["GlobalFontSizeTitle"];

            var yearsAgoString = GetYearsAgoString(yearsAgo);

            FormattedString fString = new FormattedString();
            fString.Spans.Add(new Span { Text = title, FontSize = largeFontSize, FontAttributes = FontAttributes.Bold, TextColor = Xamarin.Forms.Color.White, TextDecorations = TextDecorations.None });
            fString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = normalFontSize });
            fString.Spans.Add(new Span { Text = yearsAgoString, FontSize = normalFontSize, FontAttributes = FontAttributes.Bold, TextColor = Xamarin.Forms.Color.White });

            var label = new Label { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.Bold, FormattedText = fString };

            // Rotated -90 degrees so the word runs vertically in the narrow left column. Opacity
            // 0.7 dims it against the image.
            var suggestionLabel = new Label { Opacity = 0.7, FontSize = 16, Text = "Vorschlag", TextColor = Xamarin.Forms.Color.White, Rotation = -90, MaxLines = 1, Margin = 0, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            var iconView = new Grid { ColumnSpacing = 0, RowSpacing = 0, Margin = new Thickness(0, 0, 0, DefaultPadding - 5), Padding = 0, BackgroundColor = Xamarin.Forms.Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };

            iconView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Absolute) });
            iconView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            iconView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            iconView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            // The image goes in first and spans all three columns as the background. Children
            // added later are drawn above it.
            iconView.Children.Add(bgImage, 0, 0);
            Grid.SetColumnSpan(bgImage, 3);
            iconView.Children.Add(label, 1, 0);
            iconView.Children.Add(suggestionLabel, 0, 0);
            // The caller's action view fills the right-hand column.
            iconView.Children.Add(actionView, 2, 0);

            return iconView;
        }

        /// <summary>
        /// The order of views is fixed: scripture paragraphs, reference line, title or a 15-unit
        /// spacer, body boxes, and the daily-reading line when present.
        /// </summary>
        public static List<View> GetViewList(CalendarDay calendarDay, ImageSource imageSource = null) {
            var views = new List<View>();
            views.AddRange(GetScriptureBoxViews(calendarDay.scripture, imageSource));
            views.Add(GetBoxView(calendarDay.reference, BoxTyp.Reference));
            // A missing title is replaced by a spacer so the reference line and the body text
            // still keep a gap between them.
            if (calendarDay.title != null) {
                views.Add(GetBoxView(calendarDay.title, BoxTyp.Title));
            }
            else {
                views.Add(GetSpaceView(15));
            }
            views.AddRange(GetTextBoxViews(calendarDay.text));
            if (calendarDay.daily_reading != null) {
                views.Add(GetBoxView(calendarDay.daily_reading, BoxTyp.DailyReading));
            }
            return views;
        }
    }
}
