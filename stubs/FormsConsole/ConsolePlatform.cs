// Stand-in for the phone's screen and the Xamarin.Forms platform (a renderer): starts the app on a main loop, shows
// its pages (IsPlatformEnabled, Appearing / Disappearing), keeps the modal stack, opens alerts and prompts, and
// carries out what the user types (tap, type, pick, toggle, back) through the calls a real renderer makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsConsole
{
    public sealed class ConsolePlatform
    {
        static readonly object s_initLock = new object();
        static ConsolePlatform s_instance;

        readonly MainLoop _loop = new MainLoop();
        readonly ModalNavigation _modals;
        readonly List<object> _dialogs = new List<object>(); // open alerts / prompts / action sheets, oldest first
        List<Page> _shown = new List<Page>();                 // the pages shown now, root first
        bool _syncing;
        Application _app;

        ConsolePlatform()
        {
            _modals = new ModalNavigation(this);
            _loop.AfterWork = Sync;
        }

        /// <summary>Sets up Xamarin.Forms for this platform and starts the main loop. A second call returns the same
        /// platform with the new error handler.</summary>
        public static ConsolePlatform Init(Action<Exception> onError)
        {
            lock (s_initLock)
            {
                if (s_instance == null)
                {
                    var p = new ConsolePlatform();
                    Device.PlatformServices = new ConsolePlatformServices(p._loop);
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.RegisterSingleton<ISystemResourcesProvider>(new ConsoleSystemResources());
                    Device.Info = new PhoneInfo();
                    MessagingCenter.Subscribe<Page, AlertArguments>(p, Xamarin.Forms.Page.AlertSignalName, (_, a) => p.Open(a));
                    MessagingCenter.Subscribe<Page, PromptArguments>(p, Xamarin.Forms.Page.PromptSignalName, (_, a) => p.Open(a));
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(p, Xamarin.Forms.Page.ActionSheetSignalName, (_, a) => p.Open(a));
                    s_instance = p;
                }
                s_instance._loop.OnError = onError;
                return s_instance;
            }
        }

        void Open(object dialog)
        {
            if (_loop.IsLoopThread) _dialogs.Add(dialog);
            else _loop.Post(() => _dialogs.Add(dialog));
        }

        public T Invoke<T>(Func<T> f) => _loop.Invoke(f);

        public void Invoke(Action a) => _loop.Invoke(() => { a(); return 0; });

        /// <summary>Creates the app on the loop, takes over its navigation, starts it and shows its MainPage.</summary>
        public Application Start(Func<Application> createApp) => Invoke(() =>
        {
            if (_app != null) _app.PropertyChanged -= OnAppPropertyChanged;
            _modals.Stack.Clear();
            _dialogs.Clear();
            _shown = new List<Page>();
            var app = createApp();
            Application.Current = app;
            _app = app;
            app.NavigationProxy.Inner = _modals;
            app.PropertyChanged += OnAppPropertyChanged;
            app.SendStart();
            Sync();
            return app;
        });

        public string Screen() => Invoke(() => Render().Text);

        public void WaitIdle() => _loop.WaitIdle();

        public string WaitFor(string text, TimeSpan? timeout = null)
        {
            var limit = timeout ?? TimeSpan.FromSeconds(20);
            var deadline = DateTime.UtcNow + limit;
            while (true)
            {
                var screen = Screen();
                if (screen.Contains(text)) return screen;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"\"{text}\" did not show within {limit.TotalSeconds:0.#} s. The screen:\n{screen}");
                Thread.Sleep(100);
            }
        }

        /// <summary>The console head: prints the screen, then for each line typed carries it out and prints the screen
        /// again (or the error), until "quit" or the end of the input.</summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            var interactive = ReferenceEquals(input, Console.In) && !Console.IsInputRedirected;
            WaitIdle();
            output.Write(Screen());
            while (true)
            {
                output.Write(interactive ? "> " : "");
                output.Flush();
                var line = input.ReadLine();
                if (line == null || line.Trim() == "quit") break;
                if (!interactive) output.WriteLine("> " + line);
                var error = Execute(line);
                WaitIdle();
                output.WriteLine();
                output.Write(error != null ? "! " + error + "\n" : Screen());
            }
            output.Flush();
        }

        /// <summary>One typed line: the answer to the open alert / prompt, or a command. Returns an error text or null.</summary>
        public string Execute(string line) => Invoke(() =>
        {
            line = line ?? "";
            string error;
            try { error = _dialogs.Count > 0 ? Answer(line) : Command(line.Trim()); }
            catch (Exception e) { _loop.Report(e); error = null; } // the app's own exception: as a crash on a phone
            _loop.Guard(Sync);
            return error;
        });

        string Answer(string line)
        {
            var dialog = _dialogs[0];
            _dialogs.RemoveAt(0);
            var text = line.Trim();
            switch (dialog)
            {
                case AlertArguments a:
                    var yes = text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("y", StringComparison.OrdinalIgnoreCase);
                    a.SetResult(a.Accept != null && a.Cancel != null ? yes : a.Cancel == null);
                    break;
                case PromptArguments p:
                    p.SetResult(text == "/cancel" ? null : line.Length == 0 ? p.InitialValue ?? "" : line);
                    break;
                case ActionSheetArguments s:
                    var buttons = (s.Destruction != null ? new[] { s.Destruction } : new string[0]).Concat(s.Buttons ?? new string[0]).ToList();
                    var chosen = int.TryParse(text, out var n) && n >= 1 && n <= buttons.Count ? buttons[n - 1]
                        : buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)) ?? s.Cancel;
                    s.SetResult(chosen);
                    break;
            }
            return null;
        }

        const string Usage = "commands: tap N, type N TEXT, pick N INDEX, toggle N, back, quit";

        string Command(string line)
        {
            if (line.Length == 0) return null;
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts[0].ToLowerInvariant();
            if (verb == "back") return Back();
            if (verb != "tap" && verb != "type" && verb != "pick" && verb != "toggle") return $"unknown command \"{parts[0]}\" ({Usage})";
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n)) return $"{verb} needs an element number ({Usage})";
            var targets = Render().Targets;
            if (n < 1 || n > targets.Count) return $"no element {n}";
            var t = targets[n - 1];
            var name = KindName(t);
            if (t.Element is VisualElement ve && !ve.IsEnabled && t.Kind != Kind.Row || t.Element is MenuItem mi && !mi.IsEnabled || t.Cell != null && !t.Cell.IsEnabled)
                return $"element {n} ({name}) is disabled";
            switch (verb)
            {
                case "tap":
                    switch (t.Kind)
                    {
                        case Kind.Button: ((IButtonController)t.Element).SendClicked(); return null;
                        case Kind.ToolbarItem: ((IMenuItemController)t.Element).Activate(); return null;
                        case Kind.Tap: t.Tap.SendTapped((View)t.Element); return null;
                        case Kind.Tab: t.Tabs.CurrentPage = (Page)t.Element; return null;
                        case Kind.Toggle: return Toggle(t);
                        case Kind.Row:
                            if (t.Group >= 0) t.List.NotifyRowTapped(t.Group, t.Row, t.Cell);
                            else t.List.NotifyRowTapped(t.Row, t.Cell);
                            return null;
                        default: return $"element {n} ({name}): use " + (t.Kind == Kind.Picker ? $"pick {n} INDEX" : $"type {n} TEXT");
                    }
                case "type":
                    if (!(t.Element is InputView input)) return $"element {n} ({name}) is not an entry or editor";
                    if (input.IsReadOnly) return $"element {n} ({name}) is read-only";
                    var text = parts.Length > 2 ? parts[2] : "";
                    if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                    // The whole text is set in one step: this command never raises Completed on an
                    // Entry or the search on a SearchBar, unlike a phone's keyboard, which sends
                    // these on its return key.
                    input.SetValueFromRenderer(InputView.TextProperty, text);
                    return null;
                case "pick":
                    if (!(t.Element is Picker picker)) return $"element {n} ({name}) is not a picker";
                    if (parts.Length < 3 || !int.TryParse(parts[2], out var index) || index < 0 || index >= picker.Items.Count)
                        return $"pick {n} needs a choice from 0 to {picker.Items.Count - 1}";
                    picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    return null;
                default:
                    return t.Kind == Kind.Toggle ? Toggle(t) : $"element {n} ({name}) is not a switch or check box";
            }
        }

        static string Toggle(Target t)
        {
            if (t.Element is Switch s) s.SetValueFromRenderer(Switch.IsToggledProperty, !s.IsToggled);
            else if (t.Element is CheckBox c) c.SetValueFromRenderer(CheckBox.IsCheckedProperty, !c.IsChecked);
            return null;
        }

        static string KindName(Target t) => t.Kind switch
        {
            Kind.Tab => "tab",
            Kind.Row => "list row",
            Kind.ToolbarItem => "toolbar item",
            Kind.Tap => "tappable " + t.Element.GetType().Name,
            _ => t.Element.GetType().Name,
        };

        /// <summary>The phone's back button: the top modal page handles it or is popped; else MainPage handles it.</summary>
        string Back()
        {
            if (_modals.Stack.Count > 0)
            {
                if (!_modals.Stack[_modals.Stack.Count - 1].SendBackButtonPressed()) Observe(_app.NavigationProxy.PopModalAsync(false));
                return null;
            }
            if (_app?.MainPage == null || _app.MainPage.SendBackButtonPressed()) return null;
            return "back: nothing to go back to (a phone would leave the app)";
        }

        async void Observe(Task task) => await task; // an exception reaches the loop, then onError

        ScreenText Render()
        {
            var modal = _modals.Stack.Count > 0;
            return ScreenText.Render(_dialogs.FirstOrDefault(), ShownChain(), modal);
        }

        /// <summary>The top modal page, else MainPage, down through the current pages of NavigationPage / TabbedPage.</summary>
        List<Page> ShownChain()
        {
            var chain = new List<Page>();
            var page = _modals.Stack.Count > 0 ? _modals.Stack[_modals.Stack.Count - 1] : _app?.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>What a renderer does for the pages it shows: IsPlatformEnabled on them (which sends the alerts they
        /// queued), Disappearing to the pages that left and Appearing to the pages that came.</summary>
        void Sync()
        {
            if (!_loop.IsLoopThread)
            {
                _loop.Post(Sync);
                return;
            }
            if (_syncing) return; // a push or pop from an Appearing handler: the running Sync's next round takes it
            _syncing = true;
            try
            {
                for (var round = 0; round < 10 && SyncOnce(); round++) { }
            }
            finally { _syncing = false; }
        }

        bool SyncOnce()
        {
            var chain = ShownChain();
            if (chain.Count > 0) Enable(chain[0]);
            if (chain.SequenceEqual(_shown)) return false;
            var old = _shown;
            _shown = chain;
            var same = 0;
            while (same < old.Count && same < chain.Count && old[same] == chain[same]) same++;
            for (var i = old.Count - 1; i >= same; i--) old[i].SendDisappearing();
            if (same < chain.Count) chain[same].SendAppearing(); // cascades down through CurrentPage
            return true;
        }

        static void Enable(Page page)
        {
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>().ToList()) Enable(child);
        }

        void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage)) return;
            _modals.Stack.Clear(); // a new MainPage replaces the modal pages too, as on Android
            Sync();
        }

        /// <summary>The platform's navigation (app.NavigationProxy.Inner): the modal stack. Push and pop inside a
        /// NavigationPage are done by Xamarin.Forms itself; as on Android, there is no push outside one.</summary>
        sealed class ModalNavigation : INavigation
        {
            readonly ConsolePlatform _platform;
            public readonly List<Page> Stack = new List<Page>();
            public ModalNavigation(ConsolePlatform platform) => _platform = platform;

            public IReadOnlyList<Page> ModalStack => Stack.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// The animated flag is ignored here: the page is added, enabled and synced at once,
            /// and the task returned is already complete, while an animated modal push on a phone
            /// completes only after its animation.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                Stack.Add(page);
                Enable(page);
                _platform.Sync();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            /// <summary>
            /// As with the push, animated is ignored: the page leaves at once and the task already
            /// holds it.
            /// </summary>
            public Task<Page> PopModalAsync(bool animated)
            {
                if (Stack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty.");
                var page = Stack[Stack.Count - 1];
                Stack.RemoveAt(Stack.Count - 1);
                _platform.Sync();
                return Task.FromResult(page);
            }

            static Exception NoNavigationPage() =>
                new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PushAsync(Page page) => throw NoNavigationPage();
            public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
            public Task<Page> PopAsync() => throw NoNavigationPage();
            public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
            public Task PopToRootAsync() => throw NoNavigationPage();
            public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
            public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
            public void RemovePage(Page page) => throw NoNavigationPage();
        }
    }
}
