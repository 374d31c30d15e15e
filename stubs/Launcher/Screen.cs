// The phone's screen and touch: shows the page that FormsAppCompatActivity presents as text, and
// carries out the commands on its elements (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Peldaria.Launcher
{
    public static class Screen
    {
        private static Page Page => FormsAppCompatActivity.ShownPage;

        private static Shell Shell => Application.Current.MainPage as Shell;

        public static void Show()
        {
            Console.WriteLine($"=== {Page.Title} ===");
            foreach (var item in Page.ToolbarItems)
                Console.WriteLine($"toolbar: [{item.Text ?? NameOf(item)}]");
            foreach (var (_, text) in Walk(Page))
                if (!string.IsNullOrEmpty(text))
                    Console.WriteLine(text);
            if (Shell != null)
                Console.WriteLine("tabs: " + string.Join(" | ", Shell.CurrentItem.Items.Select(s => s == Shell.CurrentItem.CurrentItem ? $"<{s.Title}>" : s.Title)));
            Console.WriteLine();
        }

        public static void Run(string line)
        {
            string[] words = line.Split(' ', 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            string[] named = arg.Split(' ', 2);
            string text = named.Length > 1 ? named[1] : "";
            bool done = words[0] switch
            {
                "tab" => SelectTab(arg),
                "type" => Find<InputView>(named[0]) is InputView input && Set(() => input.Text = text),
                "pick" => Find<Picker>(named[0]) is Picker picker && picker.Items.Contains(text) && Set(() => picker.SelectedIndex = picker.Items.IndexOf(text)),
                "tap" => Tap(arg),
                "refresh" => Walk(Page).Select(e => e.Element).OfType<RefreshView>().FirstOrDefault() is RefreshView refresh && !refresh.IsRefreshing
                    && Set(() => ((IVisualElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true)),
                "back" => Application.Current.MainPage.SendBackButtonPressed(),
                "show" => true,
                _ => false
            };
            if (!done)
                Console.WriteLine($"?? inconnu ou impossible : {line}");
        }

        private static bool Set(Action action)
        {
            action();
            return true;
        }

        private static bool SelectTab(string title)
        {
            var section = Shell?.CurrentItem.Items.FirstOrDefault(s => s.Title == title);
            return section != null && Set(() => Shell.CurrentItem.CurrentItem = section);
        }

        private static bool Tap(string nameOrText)
        {
            var toolbarItem = Page.ToolbarItems.FirstOrDefault(t => t.Text == nameOrText || NameOf(t) == nameOrText);
            if (toolbarItem != null)
                return Set(((IMenuItemController)toolbarItem).Activate);

            foreach (var (element, _) in Walk(Page))
            {
                if (element is Button button && (button.Text == nameOrText || NameOf(button) == nameOrText))
                    return button.IsEnabled && Set(button.SendClicked);
                if (element is ImageButton imageButton && NameOf(imageButton) == nameOrText)
                    return imageButton.IsEnabled && Set(imageButton.SendClicked);
                if (element is Label label && label.Text == nameOrText && label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                    return Set(() => tap.SendTapped(label));
            }
            return false;
        }

        private static T Find<T>(string name) where T : Element
        {
            return Walk(Page).Select(e => e.Element).OfType<T>().FirstOrDefault(e => NameOf(e) == name);
        }

        /// <summary>The x:Name of an element of the page: the page's field that holds it.</summary>
        private static string NameOf(object element)
        {
            return Page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .FirstOrDefault(f => f.GetValue(Page) == element)?.Name;
        }

        /// <summary>Each visible element in order, with the text it shows (null for containers).</summary>
        private static IEnumerable<(Element Element, string Text)> Walk(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                yield break;

            switch (element)
            {
                case Label label:
                    yield return (label, label.Text);
                    break;
                case InputView input:
                    yield return (input, $"{NameOf(input)}: {(string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text)}");
                    break;
                case Button button:
                    yield return (button, $"[{button.Text}]");
                    break;
                case ImageButton imageButton:
                    yield return (imageButton, $"[{NameOf(imageButton)}]");
                    break;
                case Picker picker:
                    yield return (picker, $"{NameOf(picker)}: {picker.SelectedItem} ({string.Join(", ", picker.Items)})");
                    break;
                case Image image:
                    yield return (image, image.Source is FileImageSource file ? "image: " + file.File : null);
                    break;
                case ItemsView items:
                    yield return (items, null);
                    foreach (var view in Realise(items))
                        foreach (var child in Walk(view))
                            yield return child;
                    yield break;
                default:
                    yield return (element, null);
                    break;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Walk(child))
                    yield return descendant;
        }

        /// <summary>The items of a CollectionView, made from its templates (group headers too).</summary>
        private static IEnumerable<View> Realise(ItemsView items)
        {
            // All items are built at once from the templates here, and group footers not at all,
            // while a CollectionView on Android makes views only for the rows on screen.
            if (items.ItemsSource == null)
                yield break;
            bool grouped = items is GroupableItemsView groupable && groupable.IsGrouped;
            foreach (var item in items.ItemsSource)
            {
                if (!grouped)
                {
                    yield return Make(items.ItemTemplate, item);
                    continue;
                }
                yield return Make(((GroupableItemsView)items).GroupHeaderTemplate, item);
                foreach (var member in (IEnumerable)item)
                    yield return Make(items.ItemTemplate, member);
            }
        }

        private static View Make(DataTemplate template, object item)
        {
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            return view;
        }
    }
}
