/*
 * Builds a bilingual, scrollable help page in code from a JSON resource that is chosen by the
 * current language, and fills PageContent with a hero card, a row of jump buttons and a run of
 * titled sections. RenderContent owns the whole build: it reads Home.en.json or Home.es.json,
 * clears the panel and both lookup collections, then rebuilds everything through the small factory
 * helpers (Text, Card, Cards, Bullets, Section, Notice, DetailCard). Section records each section
 * panel under its JSON key so that the jump buttons can scroll to it. Cards records each card grid
 * with its column cap so that UpdateColumns can reflow the grids as PageContent changes width. The
 * view renders once on construction and renders again whenever the language changes while it is
 * loaded.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MahApps.Metro.IconPacks;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.Views;

public partial class HomeView : UserControl
{
    private static readonly string[] Accents = ["#1976D2", "#EF8C00", "#2E9B55", "#D84646"];
    /// <summary>
    /// Maps a JSON section key such as "stage1" to its panel for BringIntoView. It is cleared and
    /// refilled on every render, so button lambdas must look keys up at click time rather than hold
    /// a panel.
    /// </summary>
    private readonly Dictionary<string, FrameworkElement> _sections = [];
    /// <summary>
    /// When null, as with the parameterless constructor, no "Open section" or security admin
    /// buttons are created.
    /// </summary>
    private readonly Action<string>? _navigate;
    private readonly string _userName;
    /// <summary>
    /// Pairs each card grid with its column cap. UpdateColumns never sets a grid wider than this
    /// cap.
    /// </summary>
    private readonly List<(UniformGrid Grid, int Maximum)> _responsiveGrids = [];
    /// <summary>
    /// Records the language of the last render, so OnLoaded can tell whether the language changed
    /// while the view was unloaded and not subscribed.
    /// </summary>
    private bool _renderedSpanish;

    private bool Spanish => LanguageService.IsSpanish;

    public HomeView() : this(null, "") { }

    public HomeView(Action<string>? navigate, string userName)
    {
        InitializeComponent();
        _navigate = navigate;
        _userName = userName;
        // The language subscription is added on load and removed on unload, so a detached view
        // does not keep re-rendering.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Reflows only the grids registered in _responsiveGrids for the current render.
        PageContent.SizeChanged += (_, _) => UpdateColumns();
        // Builds the content right away so the view is filled before it is first loaded.
        RenderContent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        LanguageService.LanguageChanged += OnLanguageChanged;
        // Re-renders only when the language differs from the one last drawn, which avoids a
        // needless rebuild on every load.
        if (_renderedSpanish != Spanish) RenderContent();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        LanguageService.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(object? sender, EventArgs e) => RenderContent();

    /// <summary>
    /// Parses a hex colour string such as "#1976D2" with a new converter on each call; the result
    /// is cast to Brush.
    /// </summary>
    private static Brush Brush(string color) => (Brush)new BrushConverter().ConvertFromString(color)!;

    /// <summary>
    /// Returns "" when the key is absent or its value is JSON null, so callers can render optional
    /// text without null checks.
    /// </summary>
    private static string Value(JsonElement data, string key) =>
        data.TryGetProperty(key, out var value) ? value.GetString() ?? "" : "";

    /// <summary>
    /// The line height scales with font size; for example, size 14 gives 14 × 1.55 = 21.7.
    /// </summary>
    private static TextBlock Text(string text, double size = 14, bool bold = false, string color = "#334155") =>
        new() { Text = text, FontSize = size, FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal, Foreground = Brush(color), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10), LineHeight = size * 1.55 };

    /// <summary>
    /// Draws the accent as a 4-unit top border only. The right and bottom margins space the cards
    /// apart inside a UniformGrid.
    /// </summary>
    private static Border Card(UIElement child, string accent = "#1976D2", string background = "#FFFFFF") => new()
    {
        Child = child, Background = Brush(background), BorderBrush = Brush(accent), BorderThickness = new(0, 4, 0, 0),
        CornerRadius = new(8), Padding = new(22), Margin = new(0, 0, 16, 16)
    };

    /// <summary>
    /// Starts the grid at its maximum column count and registers it for reflow. UpdateColumns
    /// narrows it later to fit the actual width.
    /// </summary>
    private UniformGrid Cards(Panel parent, int maximum = 2)
    {
        var grid = new UniformGrid { Columns = maximum };
        _responsiveGrids.Add((grid, maximum));
        parent.Children.Add(grid);
        return grid;
    }

    /// <summary>
    /// Allows one column per 260 units of width, at least 1 and at most the cap. For example, width
    /// 700 gives 700 / 260 = 2 (truncated), so a grid capped at 4 shows 2; width 200 gives 0,
    /// raised to 1; width 1100 gives 4, held to 3 for a grid capped at 3.
    /// </summary>
    private void UpdateColumns()
    {
        foreach (var (grid, maximum) in _responsiveGrids)
            grid.Columns = Math.Min(maximum, Math.Max(1, (int)(PageContent.ActualWidth / 260)));
    }

    /// <summary>
    /// Each array item can be a plain string or an object whose "text" holds the line. Each row is
    /// a 28-unit marker column beside a wrapping body.
    /// </summary>
    private void Bullets(Panel parent, JsonElement array, bool numbered = false)
    {
        var index = 0;
        foreach (var item in array.EnumerateArray())
        {
            var text = item.ValueKind == JsonValueKind.String ? item.GetString()! : Value(item, "text");
            var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            // Pre-increment makes the first numbered row read "1.".
            row.Children.Add(Text(numbered ? $"{++index}." : "•", 14, true, "#1976D2"));
            var body = Text(text);
            Grid.SetColumn(body, 1);
            row.Children.Add(body);
            parent.Children.Add(row);
        }
    }

    /// <summary>
    /// Panels are appended to PageContent in call order, so the page order follows the order of the
    /// Section calls in RenderContent. GetProperty requires the key to exist in the JSON.
    /// </summary>
    private StackPanel Section(JsonElement content, string key, string accent)
    {
        var data = content.GetProperty(key);
        var panel = new StackPanel { Margin = new Thickness(0, 28, 0, 8) };
        panel.Children.Add(Text(Value(data, "title"), 25, true, accent));
        panel.Children.Add(Text(Value(data, "subtitle"), 15, false, "#64748B"));
        _sections[key] = panel;
        PageContent.Children.Add(panel);
        return panel;
    }

    private void ActionButton(Panel parent, string label, Action action)
    {
        var button = new Button { Content = label, Padding = new Thickness(14, 8, 14, 8), Margin = new Thickness(0, 8, 8, 8), HorizontalAlignment = HorizontalAlignment.Left };
        button.Click += (_, _) => action();
        parent.Children.Add(button);
    }

    private void Notice(Panel parent, string text, bool warning = false) =>
        parent.Children.Add(new Border { Background = Brush(warning ? "#FFF3DF" : "#EAF3FF"), CornerRadius = new(5), Padding = new(14), Margin = new(0, 8, 0, 8), Child = Text(text, 14, false, "#334155") });

    /// <summary>
    /// Rebuilds the whole page. The language is recorded first so that OnLoaded compares against
    /// the language of this render.
    /// </summary>
    private void RenderContent()
    {
        _renderedSpanish = Spanish;
        var language = Spanish ? "es" : "en";
        var resource = System.Windows.Application.GetResourceStream(new Uri($"pack://application:,,,/SyviRa.Admin;component/Resources/Home.{language}.json"));
        using var stream = resource!.Stream;
        using var document = JsonDocument.Parse(stream);
        var content = document.RootElement;

        // Clearing the collections with the children drops stale panels and grids, so lookups and
        // reflow see only this render's elements.
        PageContent.Children.Clear();
        _sections.Clear();
        _responsiveGrids.Clear();

        var hero = new StackPanel();
        // Replaces the {name} placeholder in the hero title with the user name, or with
        // "Administrator" when the name is empty or blank.
        hero.Children.Add(Text(Value(content.GetProperty("hero"), "title").Replace("{name}", string.IsNullOrWhiteSpace(_userName) ? "Administrator" : _userName), 36, true, "#FFFFFF"));
        hero.Children.Add(Text(Value(content.GetProperty("hero"), "subtitle"), 18, false, "#E5F1FF"));
        // Looks up "stage1" only when clicked, after the Section call further down has registered
        // it.
        ActionButton(hero, Spanish ? "Ver la guía completa" : "Read the complete guide", () => _sections["stage1"].BringIntoView());
        var heroCard = Card(hero);
        heroCard.Padding = new Thickness(32);
        heroCard.BorderThickness = new Thickness(0);
        // A diagonal gradient at 15 degrees replaces the white background and the accent border
        // that Card sets.
        heroCard.Background = new LinearGradientBrush(Color.FromRgb(17, 76, 166), Color.FromRgb(48, 179, 231), 15);
        PageContent.Children.Add(heroCard);
        var nav = new WrapPanel();
        // Each key here must exist in the JSON for its title, and must be registered later by
        // Section, or the click lookup fails.
        foreach (var key in new[] { "workflow", "stage1", "stage2", "stage3", "security", "capture", "admin", "publishedApps", "web", "modelSpec", "worker" })
        {
            var sectionKey = key;
            ActionButton(nav, Value(content.GetProperty(key), "title"), () => _sections[sectionKey].BringIntoView());
        }
        PageContent.Children.Add(nav);

        var workflow = content.GetProperty("workflow");
        var workflowPanel = Section(content, "workflow", Accents[0]);
        var workflowCards = Cards(workflowPanel, 4);
        // owners, icons and Accents each hold four entries and share iconIndex, so the workflow
        // "steps" array is expected to have no more than four items.
        var owners = new[] { "SolidWorks Add-in", "SyviRa Admin", "SyviRa Web", "SyviRa SwWorker" };
        var icons = new[] { PackIconMaterialKind.AutodeskInventorProfessional, PackIconMaterialKind.AccountCogOutline, PackIconMaterialKind.Web, PackIconMaterialKind.ServerOutline };
        var iconIndex = 0;
        foreach (var step in workflow.GetProperty("steps").EnumerateArray())
        {
            var card = new StackPanel();
            card.Children.Add(new PackIconMaterial { Kind = icons[iconIndex], Width = 32, Height = 32, Foreground = Brush(Accents[iconIndex]), Margin = new Thickness(0, 0, 0, 12) });
            // Shows the one-based step number, so the first card reads "Step 1" or "Paso 1".
            card.Children.Add(Text($"{(Spanish ? "Paso" : "Step")} {iconIndex + 1}", 12, true, Accents[iconIndex]));
            card.Children.Add(Text(Value(step, "title"), 21, true, Accents[iconIndex]));
            card.Children.Add(Text(owners[iconIndex], 12, false, "#64748B"));
            Bullets(card, step.GetProperty("items"));
            // The post-increment moves to the next icon, owner and colour only after this card has
            // used the current index.
            workflowCards.Children.Add(Card(card, Accents[iconIndex++]));
        }
        var recommended = workflow.GetProperty("recommended");
        var steps = new StackPanel();
        steps.Children.Add(Text(Value(recommended, "title"), 18, true, "#334155"));
        Bullets(steps, recommended.GetProperty("steps"), true);
        workflowPanel.Children.Add(Card(steps));

        // All three stages share one layout: a two-column grid of cards, each with location,
        // description, numbered steps and tips.
        foreach (var stageKey in new[] { "stage1", "stage2", "stage3" })
        {
            var stage = content.GetProperty(stageKey);
            var panel = Section(content, stageKey, Accents[0]);
            var cards = Cards(panel, 2);
            foreach (var section in stage.GetProperty("sections").EnumerateArray())
            {
                var cardPanel = new StackPanel();
                cardPanel.Children.Add(Text(Value(section, "title"), 20, true, "#334155"));
                cardPanel.Children.Add(Text(Value(section, "where"), 12, false, "#1976D2"));
                cardPanel.Children.Add(Text(Value(section, "what"), 14, false, "#334155"));
                cardPanel.Children.Add(Text(Value(stage, "howLabel"), 14, true, "#334155"));
                Bullets(cardPanel, section.GetProperty("steps"), true);
                foreach (var tip in section.GetProperty("tips").EnumerateArray())
                    Notice(cardPanel, tip.ValueKind == JsonValueKind.String ? tip.GetString()! : Value(tip, "text"), tip.ValueKind == JsonValueKind.Object && Value(tip, "severity") == "warning");
                // Takes the text after the last arrow as the navigation target. For example, "A →
                // B → C" gives "C"; text with no arrow is used whole.
                var node = Value(section, "where").Split('→').Last().Trim();
                if (_navigate is not null) ActionButton(cardPanel, Spanish ? "Abrir sección →" : "Open section →", () => _navigate(node));
                cards.Children.Add(Card(cardPanel));
            }
        }

        var security = content.GetProperty("security");
        var securityPanel = Section(content, "security", Accents[0]);
        var securityCards = Cards(securityPanel);
        foreach (var setting in security.GetProperty("settings").EnumerateArray())
        {
            var item = new StackPanel();
            item.Children.Add(Text(Value(setting, "setting"), 19, true, "#334155"));
            item.Children.Add(Text(Value(setting, "location"), 12, false, "#1976D2"));
            item.Children.Add(Text(Value(setting, "description"), 14, false, "#334155"));
            securityCards.Children.Add(Card(item));
        }
        var flow = security.GetProperty("flow");
        securityPanel.Children.Add(Text(Value(flow, "title"), 20, true, "#334155"));
        Bullets(securityPanel, flow.GetProperty("steps"), true);
        // Navigates to a fixed "Security Settings" target instead of one parsed from a "where"
        // path.
        if (_navigate is not null) ActionButton(securityPanel, Value(security, "adminButton"), () => _navigate("Security Settings"));

        var capture = content.GetProperty("capture");
        var capturePanel = Section(content, "capture", Accents[0]);
        var captureCards = Cards(capturePanel, 3);
        foreach (var item in capture.GetProperty("items").EnumerateArray()) captureCards.Children.Add(DetailCard(item));
        Notice(capturePanel, Value(capture, "install"));

        var admin = content.GetProperty("admin");
        var adminCards = Cards(Section(content, "admin", Accents[1]), 3);
        foreach (var name in new[] { "dimensions", "variables", "rules" })
        {
            var panel = new StackPanel();
            var topic = admin.GetProperty(name);
            panel.Children.Add(Text(Value(topic, "title"), 20, true, "#334155"));
            // Optional paragraphs are added in the fixed order text, intro, types, whatever their
            // order in the JSON.
            foreach (var text in new[] { "text", "intro", "types" })
                if (topic.TryGetProperty(text, out var value)) panel.Children.Add(Text(value.GetString()!));
            if (topic.TryGetProperty("items", out var items)) Bullets(panel, items);
            if (topic.TryGetProperty("examples", out var examples))
                foreach (var item in examples.EnumerateArray())
                {
                    var example = Text(item.GetString()!, 14, false, "#155BA9");
                    // Examples use a monospaced font to set them apart from prose.
                    example.FontFamily = new FontFamily("Consolas");
                    panel.Children.Add(example);
                }
            if (topic.TryGetProperty("tip", out var tip)) Notice(panel, tip.GetString()!);
            adminCards.Children.Add(Card(panel, Accents[1]));
        }

        var published = content.GetProperty("publishedApps");
        var publishedPanel = Section(content, "publishedApps", "#7952B3");
        publishedPanel.Children.Add(Text(Value(published, "whereTitle"), 16, true, "#334155"));
        publishedPanel.Children.Add(Text(Value(published, "where"), 14, false, "#7952B3"));
        var publishedCards = Cards(publishedPanel, 3);
        foreach (var item in published.GetProperty("actions").EnumerateArray()) publishedCards.Children.Add(DetailCard(item, "#7952B3"));
        publishedPanel.Children.Add(Text(Value(published, "lifecycleTitle"), 18, true, "#334155"));
        // Lifecycle states are added straight to the section panel, stacked full width, not in a
        // responsive grid.
        foreach (var item in published.GetProperty("states").EnumerateArray()) publishedPanel.Children.Add(DetailCard(item, "#7952B3"));

        var web = content.GetProperty("web");
        var webPanel = Section(content, "web", Accents[2]);
        var webCards = Cards(webPanel, 2);
        var fieldsPanel = new StackPanel();
        fieldsPanel.Children.Add(Text(Value(web, "formFields"), 19, true, "#334155"));
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        // Each "fields" entry is an array of strings. Only the first two are read, so each row
        // needs at least two.
        var fieldRows = web.GetProperty("fields").EnumerateArray().Select(row => row.EnumerateArray().Select(v => v.GetString()!).ToArray()).ToList();
        // Inserts the header row at index 0; the row == 0 check below makes only this row bold.
        fieldRows.Insert(0, [Value(web, "varType"), Value(web, "generatedField")]);
        for (var row = 0; row < fieldRows.Count; row++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (var column = 0; column < 2; column++)
            {
                var cell = new Border { Padding = new Thickness(8), BorderBrush = Brush("#DFE6EF"), BorderThickness = new Thickness(0, 0, 0, 1), Child = Text(fieldRows[row][column], 14, row == 0) };
                Grid.SetRow(cell, row); Grid.SetColumn(cell, column);
                grid.Children.Add(cell);
            }
        }
        fieldsPanel.Children.Add(grid);
        fieldsPanel.Children.Add(Text(Value(web, "fieldsNote"), 12, false, "#64748B"));
        webCards.Children.Add(Card(fieldsPanel, Accents[2]));

        var statesPanel = new StackPanel();
        statesPanel.Children.Add(Text(Value(web, "specStates"), 19, true, "#334155"));
        // Reads the "estado" and "desc" keys and joins them with an em dash on one line.
        foreach (var item in web.GetProperty("states").EnumerateArray()) statesPanel.Children.Add(Text($"{Value(item, "estado")} — {Value(item, "desc")}"));
        webCards.Children.Add(Card(statesPanel, Accents[2]));

        var modelSpec = content.GetProperty("modelSpec");
        var modelSpecPanel = Section(content, "modelSpec", Accents[0]);
        var modelSpecCards = Cards(modelSpecPanel, 2);
        var creation = new StackPanel();
        creation.Children.Add(Text(Value(modelSpec.GetProperty("creation"), "title"), 19, true, "#334155"));
        Bullets(creation, modelSpec.GetProperty("creation").GetProperty("steps"), true);
        modelSpecCards.Children.Add(Card(creation));
        modelSpecCards.Children.Add(DetailCard(modelSpec.GetProperty("admin"), "#7952B3"));
        modelSpecPanel.Children.Add(Text(Value(modelSpec, "statesTitle"), 20, true, "#334155"));
        modelSpecPanel.Children.Add(Text(Value(modelSpec, "statesNote"), 14, false, "#64748B"));
        var specStateCards = Cards(modelSpecPanel, 3);
        // Each state card takes its accent and background colours from the item's own "color" and
        // "bg" values.
        foreach (var item in modelSpec.GetProperty("states").EnumerateArray()) specStateCards.Children.Add(DetailCard(item, Value(item, "color"), Value(item, "bg")));

        var worker = content.GetProperty("worker");
        var workerPanel = Section(content, "worker", Accents[3]);
        workerPanel.Children.Add(Text(Value(worker, "requirements"), 19, true, "#334155"));
        Bullets(workerPanel, worker.GetProperty("reqs"));
        // The first notice uses the warning background; the second uses the default info
        // background.
        Notice(workerPanel, Value(worker, "threadSafe"), true);
        Notice(workerPanel, Value(worker, "token"));
        // Sets the column counts for the new grids right away, since SizeChanged may not fire
        // again if the width is unchanged.
        UpdateColumns();
    }

    private static Border DetailCard(JsonElement item, string accent = "#1976D2", string background = "#FFFFFF")
    {
        var panel = new StackPanel();
        // Uses the first non-empty value among title, label, state and name. FirstOrDefault
        // returns null when all are empty, so ?? gives "".
        var title = new[] { "title", "label", "state", "name" }.Select(key => Value(item, key)).FirstOrDefault(value => value.Length > 0) ?? "";
        panel.Children.Add(Text(title, 19, true, accent));
        // Body lines are appended in the order text, desc, note, each only when present.
        foreach (var key in new[] { "text", "desc", "note" })
            if (item.TryGetProperty(key, out var value)) panel.Children.Add(Text(value.GetString()!));
        return Card(panel, accent, background);
    }
}
