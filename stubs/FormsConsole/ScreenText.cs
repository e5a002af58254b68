// Stand-in for the phone's screen and the Xamarin.Forms platform (a renderer): draws the shown page, or the open
// alert / prompt / action sheet, as text, and numbers whatever a finger can use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsConsole
{
    enum Kind { Button, ToolbarItem, Tap, Row, Tab, Input, Picker, Toggle }

    /// <summary>A numbered thing on the screen that a command can use.</summary>
    sealed class Target
    {
        public Kind Kind;
        public Element Element;            // the button, entry, tab page, toolbar item, tapped view...
        public TapGestureRecognizer Tap;
        public ListView List;
        public Cell Cell;
        public int Group = -1, Row;
        public TabbedPage Tabs;
    }

    sealed class ScreenText
    {
        readonly StringBuilder _sb = new StringBuilder();
        public readonly List<Target> Targets = new List<Target>();
        public string Text => _sb.ToString();

        int Add(Target t)
        {
            Targets.Add(t);
            return Targets.Count;
        }

        void Line(int depth, string s) => _sb.Append(' ', depth * 2).Append(s).Append('\n');

        public static ScreenText Render(object dialog, IReadOnlyList<Page> chain, bool modal)
        {
            var s = new ScreenText();
            // While a dialog is open only the dialog is drawn and nothing on the page gets a
            // number, unlike a phone, which shows the dialog over the page.
            if (dialog != null) s.Dialog(dialog);
            else if (chain.Count == 0) s.Line(0, "(no page is shown)");
            else s.Page(chain, modal);
            return s;
        }

        void Dialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments a:
                    Line(0, "*** alert: " + Clean(a.Title) + " ***");
                    if (!string.IsNullOrEmpty(a.Message)) Lines(0, a.Message);
                    if (a.Accept != null && a.Cancel != null)
                        Line(0, $"buttons: {Clean(a.Accept)} / {Clean(a.Cancel)}  (answer yes for \"{Clean(a.Accept)}\", anything else for \"{Clean(a.Cancel)}\")");
                    else
                        Line(0, $"button: {Clean(a.Cancel ?? a.Accept)}  (press Enter)");
                    break;
                case PromptArguments p:
                    Line(0, "*** prompt: " + Clean(p.Title) + " ***");
                    if (!string.IsNullOrEmpty(p.Message)) Lines(0, p.Message);
                    Line(0, $"value: \"{Clean(p.InitialValue)}\"" + (string.IsNullOrEmpty(p.Placeholder) ? "" : $" placeholder \"{Clean(p.Placeholder)}\""));
                    Line(0, $"buttons: {Clean(p.Accept)} / {Clean(p.Cancel)}  (type the text for \"{Clean(p.Accept)}\"; an empty line keeps the value; /cancel for \"{Clean(p.Cancel)}\")");
                    break;
                case ActionSheetArguments sheet:
                    Line(0, "*** choose: " + Clean(sheet.Title) + " ***");
                    var n = 0;
                    if (sheet.Destruction != null) Line(0, $"[{++n}] {Clean(sheet.Destruction)}");
                    foreach (var b in sheet.Buttons ?? Enumerable.Empty<string>()) Line(0, $"[{++n}] {Clean(b)}");
                    Line(0, $"(type a number or a button's text; anything else: \"{Clean(sheet.Cancel)}\")");
                    break;
            }
        }

        void Page(IReadOnlyList<Page> chain, bool modal)
        {
            var title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            Line(0, "=== " + (modal ? "(modal) " : "") + Clean(title) + (chain.Any(p => p.IsBusy) ? " (busy)" : "") + " ===");
            foreach (var tabs in chain.OfType<TabbedPage>())
                Line(0, "tabs: " + string.Join(" | ", tabs.Children.Select(c =>
                {
                    var n = Add(new Target { Kind = Kind.Tab, Element = c, Tabs = tabs });
                    var name = Clean(c.Title);
                    return $"[{n}] " + (c == tabs.CurrentPage ? "*" + name + "*" : name);
                })));
            var items = chain.SelectMany(p => p.ToolbarItems).ToList();
            if (items.Count > 0)
                Line(0, "toolbar: " + string.Join(" | ", items.Select(i =>
                    $"[{Add(new Target { Kind = Kind.ToolbarItem, Element = i })}] " +
                    (string.IsNullOrEmpty(i.Text) ? ImageName(i.IconImageSource) : Clean(i.Text)) + (i.IsEnabled ? "" : " (disabled)"))));
            var leaf = chain[chain.Count - 1];
            if (leaf is ContentPage cp && cp.Content != null) View(cp.Content, 0);
            else if (!(leaf is ContentPage)) Line(0, $"({leaf.GetType().Name}: nothing to show)");
        }

        void View(View v, int depth)
        {
            if (v == null || !v.IsVisible) return;
            var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            var off = v.IsEnabled ? "" : " (disabled)";
            string Num(Kind k) => "[" + Add(new Target { Kind = k, Element = v, Tap = tap }) + "] ";
            string TapNum() => tap == null ? "" : Num(Kind.Tap) + "(tap) ";
            // Only the kinds below print their own line; any other view, a Slider or Stepper
            // included, takes the container path after the switch, and with no view children it
            // prints nothing and gets no number, while a phone shows it and lets a finger move it.
            switch (v)
            {
                case Label l:
                    var text = LabelText(l);
                    if (tap != null) Line(depth, TapNum() + OneLine(text) + off);
                    else if (text.Length > 0) Lines(depth, text);
                    return;
                case Button b:
                    Line(depth, Num(Kind.Button) + "(button) " + (string.IsNullOrEmpty(b.Text) ? ImageName(b.ImageSource) : OneLine(b.Text)) + off);
                    return;
                case ImageButton ib:
                    Line(depth, Num(Kind.Button) + "(image button) " + ImageName(ib.Source) + off);
                    return;
                case Image img:
                    Line(depth, TapNum() + "(image) " + ImageName(img.Source) + (tap == null ? "" : off));
                    return;
                case InputView iv:
                    var value = iv.Text ?? "";
                    var password = iv is Entry e && e.IsPassword;
                    Line(depth, Num(Kind.Input) + "(" + (v is Editor ? "editor" : v is SearchBar ? "search" : "entry") + ") \"" +
                        (password ? new string('*', value.Length) : OneLine(value)) + "\"" +
                        (string.IsNullOrEmpty(iv.Placeholder) ? "" : $" placeholder \"{OneLine(iv.Placeholder)}\"") +
                        (password ? " (password)" : "") + (iv.IsReadOnly ? " (read-only)" : "") + off);
                    return;
                case Picker p:
                    var choices = p.Items.Select((c, i) => $"{i} {OneLine(c)}");
                    Line(depth, Num(Kind.Picker) + "(picker" + (string.IsNullOrEmpty(p.Title) ? "" : $" \"{OneLine(p.Title)}\"") + ") " +
                        (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? OneLine(p.Items[p.SelectedIndex]) : "(none)") +
                        "; choices: " + (p.Items.Count == 0 ? "(none)" : string.Join(", ", choices)) + off);
                    return;
                case Switch sw:
                    Line(depth, Num(Kind.Toggle) + "(switch) " + (sw.IsToggled ? "on" : "off") + off);
                    return;
                case CheckBox cb:
                    Line(depth, Num(Kind.Toggle) + "(check box) " + (cb.IsChecked ? "checked" : "unchecked") + off);
                    return;
                // A date or time picker is numbered only when it has a tap recognizer, and no
                // command sets Date or Time, while a tap on a phone opens the system's picker.
                case DatePicker dp:
                    Line(depth, TapNum() + "(date) " + dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format) + off);
                    return;
                case TimePicker tp:
                    Line(depth, TapNum() + "(time) " + DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format) + off);
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Line(depth, "(busy...)");
                    return;
                case ListView lv:
                    List(lv, depth);
                    return;
            }
            // A container (StackLayout, Grid, FlexLayout, Frame, ScrollView, ContentView, a custom view...): its children.
            var children = ((IElementController)v).LogicalChildren.OfType<View>().Where(c => c.IsVisible).ToList();
            // Layouts print no line of their own; what is nested under a printed line (a tappable container, a list
            // row) is indented under it.
            if (tap != null) Line(depth, TapNum() + Summary(v) + off);
            foreach (var c in children) View(c, tap != null ? depth + 1 : depth);
        }

        void List(ListView lv, int depth)
        {
            Header(lv.Header, depth);
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (items.Count == 0) Line(depth, "(empty list)");
            if (lv.IsGroupingEnabled)
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Line(depth, "(group) " + CellText(group.HeaderContent));
                    for (var i = 0; i < group.Count; i++) Row(lv, g, i, group[i], depth + 1);
                }
            else
                for (var i = 0; i < items.Count; i++) Row(lv, -1, i, items[i], depth);
            Header(lv.Footer, depth);
        }

        void Header(object header, int depth)
        {
            if (header is View hv) View(hv, depth);
            else if (header != null) Lines(depth, header.ToString());
        }

        void Row(ListView lv, int group, int row, Cell cell, int depth)
        {
            var n = Add(new Target { Kind = Kind.Row, Element = lv, List = lv, Cell = cell, Group = group, Row = row });
            var off = cell.IsEnabled ? "" : " (disabled)";
            if (cell is ViewCell vc && vc.View != null)
            {
                Line(depth, $"[{n}] (row) " + Summary(vc.View) + off);
                View(vc.View, depth + 1);
            }
            else Line(depth, $"[{n}] (row) " + CellText(cell) + off);
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return OneLine(t.Text) + (string.IsNullOrEmpty(t.Detail) ? "" : " | " + OneLine(t.Detail));
                case SwitchCell s: return OneLine(s.Text) + ": " + (s.On ? "on" : "off");
                case EntryCell e: return OneLine(e.Label) + ": \"" + OneLine(e.Text) + "\"";
                case ViewCell v when v.View != null: return Summary(v.View);
                default: return "";
            }
        }

        /// <summary>The texts inside a view, on one line: what a tappable container or a list row says.</summary>
        static string Summary(View v)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement ve && !ve.IsVisible) return;
                switch (e)
                {
                    case Label l: if (LabelText(l).Length > 0) texts.Add(OneLine(LabelText(l))); return;
                    case Button b: texts.Add(OneLine(b.Text)); return;
                    case Image i: texts.Add(ImageName(i.Source)); return;
                    case InputView iv: texts.Add(OneLine(iv.Text)); return;
                }
                foreach (var c in ((IElementController)e).LogicalChildren) Collect(c);
            }
            Collect(v);
            texts.RemoveAll(string.IsNullOrEmpty);
            return texts.Count == 0 ? "(no text)" : string.Join(" | ", texts);
        }

        static string LabelText(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text ?? "";

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File ?? "";
                case UriImageSource u: return u.Uri?.ToString() ?? "";
                case FontImageSource font: return Clean(font.Glyph);
                case null: return "(no image)";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        void Lines(int depth, string text)
        {
            foreach (var l in text.Replace("\r\n", "\n").Split('\n')) Line(depth, Clean(l));
        }

        static string OneLine(string s) => Clean(s).Replace("\r\n", "\\n").Replace("\n", "\\n");

        /// <summary>Private-use characters (icon font glyphs) print as &lt;U+E145&gt;.</summary>
        public static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder(s.Length);
            foreach (var r in s.EnumerateRunes())
                if (Rune.GetUnicodeCategory(r) == System.Globalization.UnicodeCategory.PrivateUse) sb.Append($"<U+{r.Value:X4}>");
                else sb.Append(r.ToString());
            return sb.ToString();
        }
    }
}
