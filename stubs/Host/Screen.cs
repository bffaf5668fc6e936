// Stand-in for the phone's renderer: reads the current screen's visual tree into numbered text
// lines, realizing list items from their item templates as the platform would.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;

namespace Host;

/// <summary>One numbered line of the screen and the control it stands for.</summary>
public sealed class Line
{
    public int N { get; internal set; }
    public string Kind { get; internal set; }
    /// <summary>What the control is called: its text, label or placeholder.</summary>
    public string Name { get; internal set; }
    public string Text { get; internal set; }
    public Element Element { get; internal set; }
    internal object Item;
    internal ItemsView Owner;
    public override string ToString() => $"{N,3}. {Text}";
}

sealed class Screen
{
    /// <summary>
    /// Each item's view is built from its template once and kept until the item leaves ItemsSource,
    /// so every item of a list is realized and read at once, unlike the platform's CollectionView,
    /// which builds views only for items in sight and recycles them as the list scrolls.
    /// </summary>
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realized = new();
    readonly List<Line> lines = new();
    string indent = "", itemName;
    Element itemTarget;

    public static List<Line> Read(Shell shell, Popup popup)
    {
        var s = new Screen();
        if (popup != null)
        {
            s.Add("title", "== popup ==", null);
            s.Walk(popup.Content);
            return s.lines;
        }
        var page = shell.Navigation.ModalStack.LastOrDefault() ?? shell.CurrentPage;
        var stack = shell.CurrentItem?.CurrentItem?.Stack.Count ?? 0;
        s.Add("title", $"== {shell.CurrentState?.Location} | {page?.Title}{(stack > 1 ? "  (back)" : "")} ==", null);
        if (page == null) return s.lines;
        foreach (var t in page.ToolbarItems)
            s.Add("toolbar", $"[toolbar] {t.Text}", t, t.Text);
        s.Walk(page is ContentPage cp ? cp.Content : page);
        var sections = shell.CurrentItem?.Items.Where(i => i.IsVisible).ToList();
        if (page == shell.CurrentPage && sections?.Count > 1)
            foreach (var section in sections)
                s.Add("tab", $"[tab] {section.Title}{(section == shell.CurrentItem.CurrentItem ? " *" : "")}", section, section.Title);
        return s.lines;
    }

    Line Add(string kind, string text, Element e, string name = null)
    {
        var line = new Line { N = lines.Count + 1, Kind = kind, Text = indent + text, Element = e, Name = name ?? text };
        if (e != null && !PhoneHost.Enabled(e)) line.Text += "  (disabled)";
        lines.Add(line);
        return line;
    }

    static IEnumerable<Element> Children(Element e) =>
        ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().Where(c => c is not VisualElement v || v.IsVisible);

    static IEnumerable<Element> Descendants(Element e) => Children(e).SelectMany(c => Descendants(c).Prepend(c));

    public static string LabelText(Label l)
    {
        var t = l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text;
        // HTML text only has its tags stripped by this pattern, whereas the platform renders the
        // markup; character entities such as &amp; stay as written.
        if (l.TextType == TextType.Html) t = Regex.Replace(t ?? "", "<[^>]+>", "");
        return t?.Trim();
    }

    public static View TapOwner(Element e)
    {
        for (; e is View v; e = e.Parent)
            if (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return v;
        return null;
    }

    static bool OwnTap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static bool Namable(Element e) => e is CheckBox or DatePicker or Picker or Switch or Stepper or Slider;

    /// <summary>A custom field: a layout with a Placeholder around one Entry, Editor or Picker.</summary>
    static View Composite(Element e) =>
        e is Layout or ContentView && e.GetType().GetProperty("Placeholder")?.PropertyType == typeof(string)
            && Descendants(e).Where(d => d is InputView or Picker).ToList() is [View inner] ? inner : null;

    static string Prop(object o, string name) => o?.GetType().GetProperty(name)?.GetValue(o) as string;

    string Neighbour(Element e)
    {
        var labels = e.Parent == null ? [] : Children(e.Parent).OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrEmpty(t)).ToList();
        return itemName ?? string.Join(" ", labels);
    }

    void Walk(Element e, string name = null)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        if (Composite(e) is { } inner)
        {
            Field(inner, Prop(e, "Placeholder"), Prop(e, "ErrorMsg"));
            return;
        }
        switch (e)
        {
            case InputView or Picker:
                Field((View)e, name ?? (Prop(e, "Placeholder") is { Length: > 0 } p ? p : Prop(e, "Title") is { Length: > 0 } t ? t : Neighbour(e)), null);
                return;
            case DatePicker dp:
                Add("date", $"[date] {name ?? Neighbour(e)}: {dp.Date?.ToString(dp.Format)}", e, name ?? Neighbour(e));
                return;
            case CheckBox cb:
                Add("check", $"[{(cb.IsChecked ? "x" : " ")}] {name ?? Neighbour(e)}", e, name ?? Neighbour(e));
                return;
            case RadioButton rb:
                Add("radio", $"({(rb.IsChecked ? "o" : " ")}) {rb.ContentAsString()}", e, rb.ContentAsString());
                return;
            case Switch sw:
                Add("switch", $"[{(sw.IsToggled ? "on" : "off")}] {name ?? Neighbour(e)}", e, name ?? Neighbour(e));
                return;
            case Stepper or Slider:
                var (v, min, max) = e is Stepper st ? (st.Value, st.Minimum, st.Maximum) : (((Slider)e).Value, ((Slider)e).Minimum, ((Slider)e).Maximum);
                Add("stepper", $"[{e.GetType().Name.ToLowerInvariant()}] {name ?? Neighbour(e)} {v} ({min}..{max})", e, name ?? Neighbour(e));
                return;
            case Button b:
                Add("button", $"[{b.Text}]", e, b.Text);
                return;
            case ImageButton ib:
                Add("button", $"[image {Source(ib.Source)}]", e, Source(ib.Source));
                return;
            case Label l:
                var text = LabelText(l);
                if (string.IsNullOrEmpty(text) || itemName != null && (!OwnTap(l) || l == itemTarget)) return;
                Add(TapOwner(l) != null ? "tap" : "label", text.Replace("\n", "\n     " + indent) + (TapOwner(l) != null ? "  (tap)" : ""), l, text);
                return;
            case Image img:
                if (itemName == null ? TapOwner(img) != null : OwnTap(img) && img != itemTarget)
                    Add("tap", $"<image {Source(img.Source)}>  (tap)", img, Source(img.Source));
                return;
            case ActivityIndicator ai:
                if (ai.IsRunning) Add("busy", "(loading...)", null);
                return;
            case ItemsView iv:
                Items(iv);
                return;
            case View chart when chart.GetType().GetProperty("Series")?.GetValue(chart) is IEnumerable series:
                foreach (var s in series)
                {
                    var values = (s.GetType().GetProperty("Values")?.GetValue(s) as IEnumerable)?.Cast<object>().Select(v => v is double d ? d.ToString("0.##") : v?.ToString() ?? "-").ToList() ?? [];
                    Add("chart", $"[chart {Regex.Replace(s.GetType().Name, "Series.*", "").ToLowerInvariant()}] {Prop(s, "Name")}{(values.Count > 12 ? "... " : "")}{string.Join(" ", values.TakeLast(12))}", null);
                }
                return;
        }
        var kids = Children(e).ToList();
        // A control beside plain labels (a caption, a unit) is shown as one line named by them.
        if (itemName == null && kids.Count(Namable) == 1 && kids.Count(k => k is Label) > 0
            && kids.All(k => Namable(k) || k is Label l2 && !OwnTap(l2) || k is Image or BoxView))
        {
            Walk(kids.First(Namable), string.Join(" ", kids.OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrEmpty(t))));
            return;
        }
        foreach (var k in kids) Walk(k);
    }

    void Field(View input, string name, string error)
    {
        var value = input switch
        {
            Entry { IsPassword: true } en => new string('*', en.Text?.Length ?? 0),
            InputView iv => iv.Text,
            Picker p => p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] + " v" : "v",
            _ => null,
        };
        var kind = input is Picker ? "picker" : "entry";
        Add(kind, $"[{kind}] {(string.IsNullOrEmpty(name) ? "" : name + ": ")}{value}{(string.IsNullOrEmpty(error) ? "" : "  ! " + error)}", input, name);
    }

    static string Source(ImageSource s) => s switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString(),
        _ => s?.GetType().Name,
    };

    void Items(ItemsView iv)
    {
        var items = iv.ItemsSource?.Cast<object>().ToList() ?? [];
        if (items.Count == 0)
        {
            if (iv.EmptyView is string empty) Add("label", empty, null);
            else if (iv.EmptyView is View ev) Walk(ev);
            return;
        }
        var views = Realized.GetOrCreateValue(iv);
        foreach (var gone in views.Keys.Where(k => !items.Contains(k)).ToList())
        {
            iv.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }
        var (outerIndent, outerName, outerTarget) = (indent, itemName, itemTarget);
        foreach (var item in items)
        {
            if (!views.TryGetValue(item, out var view))
                views[item] = view = Realize(iv, item);
            if (view is { IsVisible: false }) continue;
            var name = view == null ? item?.ToString() : string.Join(" / ", Descendants(view).Prepend(view).OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrEmpty(t)));
            var selected = iv is SelectableItemsView sv && (Equals(sv.SelectedItem, item) || sv.SelectedItems?.Contains(item) == true);
            var target = iv is SelectableItemsView { SelectionMode: not SelectionMode.None } ? (Element)iv : FirstTap(view);
            var line = Add("item", $"- {name}{(selected ? "  (selected)" : "")}{(target != null ? "  (tap)" : "")}", target, name);
            line.Item = item;
            line.Owner = iv;
            (indent, itemName, itemTarget) = (outerIndent + "    ", name, target);
            if (view != null) foreach (var k in Children(view)) Walk(k);
            (indent, itemName, itemTarget) = (outerIndent, outerName, outerTarget);
        }
    }

    static View FirstTap(View view) =>
        view == null ? null : Descendants(view).Prepend(view).OfType<View>().FirstOrDefault(OwnTap);

    static View Realize(ItemsView iv, object item)
    {
        var template = iv.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, iv) : iv.ItemTemplate;
        if (template == null) return null;
        var content = template.CreateContent();
        var view = content as View ?? (content as ViewCell)?.View;
        view.BindingContext = item;
        iv.AddLogicalChild(view);
        return view;
    }
}
