using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace TalbeRia.ControlPanel.Pages
{
    public sealed partial class DashboardPage : PanelPageBase
    {
        /// <summary>
        /// Feed rows reserve this much for their words when words and tags share one line.
        /// </summary>
        private const double FeedWordsWidth = 200;

        /// <summary>
        /// Under this width the feed's tools break onto two lines.
        /// </summary>
        private const double FeedNarrowWidth = 620;

        /// <summary>
        /// Rows the feed shows before older activity is asked for.
        /// </summary>
        private const int FeedPageSize = 20;

        /// <summary>
        /// How long the count line waits after typing before it is announced.
        /// </summary>
        private static readonly TimeSpan AnnounceAfter = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Restarted on each typed change, so it fires 500 ms after the last one.
        /// </summary>
        private readonly DispatcherTimer announce = new DispatcherTimer { Interval = AnnounceAfter };

        /// <summary>
        /// The Dashboard's filter over the rows it was handed.
        /// </summary>
        private ActivityFilter filter = new ActivityFilter(Array.Empty<FeedRowView>());

        /// <summary>
        /// What the filter last answered.
        /// </summary>
        private ActivityFilterResult? filterResult;

        /// <summary>
        /// The rows the filter was built over.
        /// </summary>
        private Items<FeedRowView>? paintedRows;

        /// <summary>
        /// The filter the boxes show.
        /// </summary>
        private ActivityFilterState filterState = ActivityFilterState.None;

        // The state, the toggle and the kept note the list was last painted for.
        private ActivityFilterState paintedState;
        private bool paintedAll;
        private string paintedKept = string.Empty;

        private bool showAllFeed;
        private bool feedNarrow;
        /// <summary>
        /// Set while the page writes the search box or pickers itself, so their change handlers
        /// ignore those writes.
        /// </summary>
        private bool syncing;

        // Set when the state, not the search box, decides the query of the next paint.
        private bool stateOwnsQuery;

        private string pendingAnnouncement = string.Empty;
        private string lastAnnouncement = string.Empty;

        /// <summary>
        /// Index 0 of each list is the "All" choice with a null key. From index 1 on, choice i
        /// stands for the filter's item i - 1, and SyncTools and RebuildChoices rely on that shift.
        /// </summary>
        private List<FeedChoice> accountChoices = new List<FeedChoice>();
        private List<FeedChoice> shieldChoices = new List<FeedChoice>();

        // The roster each request card last painted.
        private Items<string>? paintedWebRows;
        private Items<string>? paintedRestoreRows;

        private readonly LockBadge webApplyBadge = new LockBadge("", "", false, "dash-web-apply-badge");
        private readonly LockBadge restoreApplyBadge = new LockBadge("", "", false, "dash-restore-apply-badge");
        private readonly BulletList webList = new BulletList("dash-web-request-list");
        private readonly BulletList restoreList = new BulletList("dash-restore-pending-list");

        /// <summary>
        /// Wires the delayed count announcement and the "/" shortcut to the search box.
        /// </summary>
        private void InitFeed()
        {
            this.announce.Tick += (_, _) =>
            {
                // Stopped first, so the line is spoken once per pause rather than once per tick.
                this.announce.Stop();
                this.Announce();
            };
            // The page listens for characters to catch the "/" shortcut.
            this.CharacterReceived += this.OnPageCharacter;
        }

        /// <summary>
        /// Paint the activity feed, its tools and its count from the current view and filter.
        /// </summary>
        private void PaintFeed(bool typed = false)
        {
            // Unless the state set the query itself, the search box holds what was typed.
            if (!this.stateOwnsQuery && this.FeedSearch.Text != this.filterState.Query)
            {
                this.filterState = this.filterState with { Query = this.FeedSearch.Text };
            }

            // The flag holds for one paint only.
            this.stateOwnsQuery = false;

            // With no actions, the tools, list and footer are all hidden and the empty note shows.
            bool any = this.view.HasActions;
            this.FeedCard.Description = any ? this.view.FeedDesc : string.Empty;
            this.FeedActions.Visibility = Show(any);
            this.ClearButton.IsEnabled = this.view.CanClearActions;
            LockBadgeView? clear = any ? this.view.ClearBadge : null;
            this.clearBadge.Apply(clear?.Text, clear?.Tip ?? string.Empty);

            this.FeedEmpty.Visibility = Show(!any);
            // Fresh means a different rows instance. A new Items holding the same rows still
            // builds a new filter and may rebuild the choices.
            bool fresh = !ReferenceEquals(this.view.FeedRows, this.paintedRows);
            if (fresh)
            {
                // New rows: a new filter over them, and choices to match.
                this.paintedRows = this.view.FeedRows;
                this.filter = new ActivityFilter(this.view.FeedRows);
                // Reads the new filter, so it must follow the line above.
                this.RebuildChoices();
            }

            bool tools = any && this.filter.ShowsFilterRow;
            if (!tools && this.filterState != ActivityFilterState.None)
            {
                // Nothing to filter any more, so nothing is filtered.
                this.filterState = ActivityFilterState.None;
            }

            // The filter settles choices that no longer match any row.
            ActivityFilterState settled = this.filter.Reconcile(this.filterState);
            bool moved = settled != this.filterState;
            this.filterState = settled;

            // A paint that changed nothing the filter could act on stops here rather
            // than rebuilding the list.
            if (!fresh && !moved && this.filterState.SameResult(this.paintedState)
                && this.showAllFeed == this.paintedAll
                && this.filterResult is not null && this.view.FeedKept == this.paintedKept)
            {
                return;
            }

            ActivityFilterResult result = this.filter.Apply(this.filterState);
            this.filterResult = result;
            // SameResult, not equality, decides whether the list is rebuilt. A change the filter
            // treats as the same result, or a new kept note on its own, repaints the tools and
            // footer but keeps the list.
            bool list = fresh || !this.filterState.SameResult(this.paintedState)
                || this.showAllFeed != this.paintedAll;
            // The painted fields are recorded here, so the early return above compares against
            // this paint next time.
            this.paintedKept = this.view.FeedKept;
            this.paintedState = this.filterState;
            this.paintedAll = this.showAllFeed;

            this.FeedTools.Visibility = Show(tools);
            this.FeedCountRow.Visibility = Show(tools);
            this.FeedAccountHost.Visibility = Show(tools && this.filter.ShowsAccountFilter);
            this.FeedShieldHost.Visibility = Show(tools && this.filter.ShowsShieldFilter);
            // LayoutTools reads the hosts' visibility, so it must follow the three lines above.
            this.LayoutTools();
            // Runs after RebuildChoices, so the counts go into the choice lists the pickers now
            // show.
            this.SyncTools(tools, result);

            bool noMatch = any && result.Shown == 0;
            this.FeedList.Visibility = Show(any && !noMatch);
            this.FeedNoMatch.Visibility = Show(noMatch && tools);

            // With a page of 20, 25 shown rows offer older activity and 20 do not.
            bool showOlder = result.Shown > FeedPageSize && !this.showAllFeed;
            string kept = this.view.FeedKept;
            this.FeedFooter.Visibility = Show(any && !noMatch && (showOlder || kept.Length > 0));
            this.FeedKeptText.Text = kept;
            this.FeedKeptText.Visibility = Show(kept.Length > 0);
            this.FeedOlderButton.Visibility = Show(showOlder);

            if (tools)
            {
                this.PaintCount(result, typed);
            }

            if (noMatch && tools)
            {
                this.FeedNoMatchBody.Text = ActivityFilter.NoMatchText(this.filterState);
            }

            if (!list)
            {
                return;
            }

            // Showing all passes int.MaxValue, so no day is cut short.
            Items<FeedDayView> sections =
                this.filter.Days(result, this.showAllFeed ? int.MaxValue : FeedPageSize);
            this.FeedList.ItemsSource = new CollectionViewSource
            {
                IsSourceGrouped = true,
                ItemsPath = new PropertyPath(nameof(FeedDayView.Rows)),
                Source = sections.ToList(),
            }.View;
        }

        /// <summary>
        /// Paint the count line and queue its announcement when it followed typing.
        /// </summary>
        private void PaintCount(ActivityFilterResult result, bool typed)
        {
            string line = this.filter.CountLine(this.filterState, result);
            bool set = this.filterState.IsSet;

            // While a filter is set, the first word of the line stands out in a stronger weight.
            int split = set ? line.IndexOf(' ', System.StringComparison.Ordinal) : 0;
            this.FeedCountLead.Text = set ? line[..split] : string.Empty;
            this.FeedCountLead.FontWeight = FontWeights.SemiBold;
            this.FeedCountLead.Foreground = Brushes.Get("AgTextStrongBrush");
            this.FeedCountRest.Text = line[split..];
            this.FeedShowAllButton.Visibility = Show(set);

            string announcement = result.Shown == 0 && set
                ? $"Nothing matches. {ActivityFilter.NoMatchText(this.filterState)}"
                : line;
            // Typed and new: queue the line and restart the timer, so only the line left after a
            // 500 ms pause is spoken. Not typed: record it as heard without speaking, so typing
            // back to it says nothing. Typed but unchanged: drop any queued line.
            if (typed && announcement != this.lastAnnouncement)
            {
                this.pendingAnnouncement = announcement;
                this.announce.Stop();
                this.announce.Start();
            }
            else if (!typed)
            {
                this.lastAnnouncement = announcement;
            }
            else
            {
                this.announce.Stop();
                this.pendingAnnouncement = string.Empty;
            }
        }

        /// <summary>
        /// Announce the waiting count line to screen readers, once.
        /// </summary>
        private void Announce()
        {
            // Nothing is spoken twice in a row, or when nothing is queued.
            if (this.pendingAnnouncement.Length == 0 || this.pendingAnnouncement == this.lastAnnouncement)
            {
                return;
            }

            this.lastAnnouncement = this.pendingAnnouncement;
            // MostRecent lets a reader drop older notices with the same activity id that are still
            // waiting.
            FrameworkElementAutomationPeer.FromElement(this.FeedCount)?.RaiseNotificationEvent(
                AutomationNotificationKind.ActionCompleted,
                AutomationNotificationProcessing.MostRecent,
                this.pendingAnnouncement,
                "dash-feed-count");
        }

        /// <summary>
        /// Rebuild the account and shield choices when the filter offers different ones.
        /// </summary>
        private void RebuildChoices()
        {
            List<ActivityFilterItem> accounts = this.filter.Accounts.ToList();
            List<ActivityFilterItem> shields = this.filter.Shields.ToList();
            // The current choices are compared with the filter's, skipping the "All" entry. Shield
            // choices are compared with an empty kind, which is how they are built. An empty
            // account list always rebuilds.
            if (this.accountChoices.Count > 0
                && this.accountChoices.Skip(1).Select(
                    choice => new ActivityFilterItem(choice.Key, choice.Label, choice.Kind))
                    .SequenceEqual(accounts)
                && this.shieldChoices.Skip(1).Select(
                    choice => new ActivityFilterItem(choice.Key, choice.Label, string.Empty))
                    .SequenceEqual(shields))
            {
                return;
            }

            this.accountChoices =
            [
                new FeedChoice(null, "All accounts", string.Empty, true),
                .. this.filter.Accounts.Select(
                    item => new FeedChoice(item.Key, item.Label, item.Kind, false)),
            ];
            this.shieldChoices =
            [
                new FeedChoice(null, "All shields", string.Empty, true),
                .. this.filter.Shields.Select(
                    item => new FeedChoice(item.Key, item.Label, string.Empty, false)),
            ];

            // Swapping ItemsSource can raise SelectionChanged, and the flag keeps the pickers'
            // handlers from taking that for a pick.
            this.syncing = true;
            this.FeedAccountBox.ItemsSource = this.accountChoices;
            this.FeedShieldBox.ItemsSource = this.shieldChoices;
            this.syncing = false;
        }

        /// <summary>
        /// Bring the search box, the counts and the pickers in line with the filter state.
        /// </summary>
        private void SyncTools(bool tools, ActivityFilterResult result)
        {
            if (!tools)
            {
                // The box is emptied under the flag, so OnFeedSearchChanged does not start another
                // paint.
                this.syncing = true;
                this.FeedSearch.Text = string.Empty;
                this.syncing = false;
                return;
            }

            this.syncing = true;
            // Written only when it differs, as each write raises TextChanged and moves the caret.
            if (this.FeedSearch.Text != this.filterState.Query)
            {
                this.FeedSearch.Text = this.filterState.Query;
            }

            for (int i = 1; i < this.accountChoices.Count; i++)
            {
                // Choice i takes count i - 1, since the "All" entry has none. With three accounts,
                // choices 1 to 3 take counts 0 to 2.
                this.accountChoices[i].Count = result.AccountCounts[i - 1];
            }

            for (int i = 1; i < this.shieldChoices.Count; i++)
            {
                this.shieldChoices[i].Count = result.ShieldCounts[i - 1];
            }

            Select(this.FeedAccountBox, this.FeedAccountRing, this.accountChoices, this.filterState.Account);
            Select(this.FeedShieldBox, this.FeedShieldRing, this.shieldChoices, this.filterState.Shield);
            this.syncing = false;
        }

        /// <summary>
        /// Select the choice for the key and mark the picker while a choice is in force.
        /// </summary>
        private static void Select(ComboBox box, Border ring, List<FeedChoice> choices, string? key)
        {
            // A key not in the list gives -1, which falls back to index 0, "All". A null key
            // matches "All" directly.
            int index = Math.Max(0, choices.FindIndex(choice => choice.Key == key));
            if (box.SelectedIndex != index)
            {
                box.SelectedIndex = index;
            }

            if (key is null)
            {
                // Clearing returns the picker to its style. The border brush and foreground are
                // cleared too, though only the background is set here.
                box.ClearValue(Control.BackgroundProperty);
                box.ClearValue(Control.BorderBrushProperty);
                box.ClearValue(Control.ForegroundProperty);
                ring.Visibility = Visibility.Collapsed;
            }
            else
            {
                box.Background = Brushes.Get("AgAccentWashBrush");
                ring.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A choice's count shows only in the open list, not in the closed picker.
        /// </summary>
        private void OnFeedCountLoaded(object sender, RoutedEventArgs e)
        {
            // The count is kept inside the open list's items. In the closed picker there is no
            // ComboBoxItem above it, so the count is collapsed.
            if (sender is not FrameworkElement element)
            {
                return;
            }

            for (DependencyObject? parent = VisualTreeHelper.GetParent(element);
                parent is not null;
                parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is ComboBoxItem)
                {
                    return;
                }
            }

            element.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The pickers' width, read from the page resource of the same name.
        /// </summary>
        private double FeedFilterWidth => (double)this.Resources["FeedFilterWidth"];

        /// <summary>
        /// Find a feed row's time, words and trailing tags panel, first moving a fresh
        /// row's words and tags into a lead-and-trail panel.
        /// </summary>
        private static (TextBlock Time, StackPanel Values, Panel Lead)? FeedRowParts(Grid root)
        {
            // A reused container is already split into the time and a lead-and-trail panel, which
            // is two children. One still as the template made it has three and is split here,
            // once.
            if (root.Children is { Count: 2 } leadTrail)
            {
                if (leadTrail[0] is TextBlock time && leadTrail[1] is TrailingPanel lead
                    && lead.Children is { Count: 2 } stack
                    && stack[0] is StackPanel values && stack[1] is WrapPanel actions)
                {
                    return (time, values, actions);
                }
            }
            else if (root.Children is { Count: 3 } all
                && all[0] is TextBlock t && all[1] is StackPanel w && all[2] is StackPanel tag)
            {
                TextBlock time = t;

                // The words lead and the tags trail; the tags wrap under the words
                // when both do not fit on one line.
                root.Children.Remove(w);
                root.Children.Remove(tag);
                var trail = new WrapPanel
                {
                    ColumnSpacing = 6,
                    RowSpacing = 4,
                    VerticalAlignment = VerticalAlignment.Top,
                };
                var lead = new TrailingPanel { ColumnSpacing = 12, RowSpacing = 6, MinLeadWidth = FeedWordsWidth };
                lead.Children.Add(w);
                lead.Children.Add(trail);
                // Column 1 with a span of 2 lays the panel over the template's words and tags
                // columns.
                Grid.SetColumn(lead, 1);
                Grid.SetColumnSpan(lead, 2);
                root.Children.Add(lead);
                return (time, w, trail);
            }

            return null;
        }

        /// <summary>
        /// Fill a feed row container with the row it now shows, marking the search words.
        /// </summary>
        private void OnFeedRowChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            // Containers in the recycle queue are skipped, and so is any whose shape is not one of
            // the two above.
            if (!args.InRecycleQueue && args.Item is FeedRowView row
                && args.ItemContainer.ContentTemplateRoot is Grid rowRoot
                && FeedRowParts(rowRoot) is var parts && parts is not null)
            {
                (TextBlock time, StackPanel values, Panel trailing) = parts.Value;
                AutomationProperties.SetName(args.ItemContainer, row.AutomationName);

                time.Text = row.Time;
                // Before the first filter answer there are no words, so nothing is marked.
                IReadOnlyList<string> words = this.filterResult?.Words ?? Array.Empty<string>();

                if (values.Children is { Count: >= 2 } valuesKids
                    && valuesKids[0] is TextBlock what && valuesKids[1] is Grid who)
                {
                    Mark(what, row.What, words);
                    if (who.Children is { Count: 3 } account
                        && account[1] is TextBlock name && account[2] is TextBlock kind)
                    {
                        Mark(name, row.AccountName, words);
                        // The kind is shown as "· " plus the kind, but its marks are found on the
                        // bare kind and shifted by the two-character prefix. Kind "child" with
                        // word "chi" gives range (0, 3), marked at (2, 3).
                        kind.Text = row.HasAccountKind ? $"· {row.AccountKind}" : string.Empty;
                        Mark(kind, kind.Text, words, ActivityText.Marks(row.AccountKind, words), 2);
                    }

                    if (values.Children.Count > 2 && values.Children[2] is TextBlock detail)
                    {
                        Mark(detail, row.Detail, words);
                    }
                }

                // A container filled before reuses its two tags, while a fresh one has none and
                // gets them built.
                if (trailing.Children is { Count: 2 } tagsKids
                    && tagsKids[0] is Tag shield && tagsKids[1] is Tag confidence)
                {
                    shield.Text = row.ShieldTag;
                    shield.Tone = row.ShieldTagOn ? TagTone.Ok : TagTone.Plain;
                    confidence.Text = row.ConfidenceTag;
                    confidence.Visibility = ConfidenceShown(row);
                }
                else
                {
                    trailing.Children.Clear();
                    trailing.Children.Add(Unread(new Tag(row.ShieldTag,
                        row.ShieldTagOn ? TagTone.Ok : TagTone.Plain, null, "dash-feed-shield-tag")));
                    Tag confidenceTag = Unread(new Tag(row.ConfidenceTag, TagTone.Plain, null, "dash-feed-confidence-tag"));
                    confidenceTag.Visibility = ConfidenceShown(row);
                    trailing.Children.Add(confidenceTag);
                }
            }
        }

        /// <summary>
        /// The confidence tag shows only when it has text.
        /// </summary>
        private static Visibility ConfidenceShown(FeedRowView row) =>
            row.ConfidenceTag.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Hide a tag from screen readers; the row's own name already says it.
        /// </summary>
        private static Tag Unread(Tag tag)
        {
            tag.HideFromReaders();
            return tag;
        }

        /// <summary>
        /// A trimmed line gets its full text as a tooltip.
        /// </summary>
        private void OnFeedWhatTrimmed(TextBlock sender, IsTextTrimmedChangedEventArgs args) =>
            ToolTipService.SetToolTip(sender, sender.IsTextTrimmed ? sender.Text : null);

        /// <summary>
        /// Highlight the search words in a text block.
        /// </summary>
        private static void Mark(TextBlock block, string shown, IReadOnlyList<string> words,
            IReadOnlyList<(int Index, int Length)>? ranges = null, int offset = 0)
        {
            // Cleared first, so a reused block loses its last row's marks even when this row
            // matches nothing.
            block.TextHighlighters.Clear();
            if (ranges is null)
            {
                ranges = ActivityText.Marks(shown, words);
            }

            if (ranges.Count == 0)
            {
                return;
            }

            // The foreground is the block's own, so marked text keeps its colour on the wash.
            var highlighter = new TextHighlighter
            {
                Background = Brushes.Get("AgInfoWashBrush"),
                Foreground = block.Foreground,
            };
            foreach ((int index, int length) in ranges)
            {
                highlighter.Ranges.Add(new TextRange { StartIndex = index + offset, Length = length });
            }

            block.TextHighlighters.Add(highlighter);
        }

        /// <summary>
        /// Handle the feed search changed event.
        /// </summary>
        private void OnFeedSearchChanged(object sender, TextChangedEventArgs e)
        {
            if (this.syncing || this.FeedSearch.Text == this.filterState.Query)
            {
                return;
            }

            this.filterState = this.filterState with { Query = this.FeedSearch.Text };
            // A typed change lets the count line be announced.
            this.PaintFeed(typed: true);
        }

        /// <summary>
        /// Handle the feed account picked event.
        /// </summary>
        private void OnFeedAccountPicked(object sender, SelectionChangedEventArgs e)
        {
            if (this.syncing || this.FeedAccountBox.SelectedItem is not FeedChoice choice)
            {
                return;
            }

            // A pick counts as typed too, so the count after it is announced.
            this.filterState = this.filterState with { Account = choice.Key };
            this.PaintFeed(typed: true);
        }

        /// <summary>
        /// Handle the feed shield picked event.
        /// </summary>
        private void OnFeedShieldPicked(object sender, SelectionChangedEventArgs e)
        {
            if (this.syncing || this.FeedShieldBox.SelectedItem is not FeedChoice choice)
            {
                return;
            }

            this.filterState = this.filterState with { Shield = choice.Key };
            this.PaintFeed(typed: true);
        }

        /// <summary>
        /// Handle the feed show all event.
        /// </summary>
        private void OnFeedShowAll(object sender, RoutedEventArgs e)
        {
            this.filterState = ActivityFilterState.None;
            // The state now owns the query, so the next paint does not copy the old box text back
            // in. SyncTools then empties the box.
            this.stateOwnsQuery = true;
            this.PaintFeed(typed: true);
            _ = this.FeedSearch.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Handle the feed older event.
        /// </summary>
        private void OnFeedOlder(object sender, RoutedEventArgs e)
        {
            this.showAllFeed = true;
            // Without the typed flag, the list grows with no announcement.
            this.PaintFeed();
        }

        /// <summary>
        /// Handle the feed tools key down event.
        /// </summary>
        private void OnFeedToolsKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Escape is left to an open drop-down, so it closes that first.
            if (e.Key != VirtualKey.Escape
                || this.FeedAccountBox.IsDropDownOpen
                || this.FeedShieldBox.IsDropDownOpen)
            {
                return;
            }

            ActivityFilterState escaped = this.filterState.Escape(out bool changed);
            // When Escape changes nothing, the key is left unhandled and travels on.
            if (!changed)
            {
                return;
            }

            e.Handled = true;
            this.filterState = escaped;
            this.stateOwnsQuery = true;
            this.PaintFeed(typed: true);
        }

        /// <summary>
        /// Handle the find accelerator event.
        /// </summary>
        private void OnFindAccelerator(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            args.Handled = this.FocusSearch();
        }

        /// <summary>
        /// Handle the page character event.
        /// </summary>
        private void OnPageCharacter(UIElement sender, CharacterReceivedRoutedEventArgs e)
        {
            // Only a '/' that nothing has handled yet moves focus.
            if (e.Handled || e.Character != '/')
            {
                return;
            }

            object? focused = this.XamlRoot is null ? null : FocusManager.GetFocusedElement(this.XamlRoot);
            // A '/' typed into a text field or an open picker stays there.
            if (focused is TextBox or PasswordBox or NumberBox or RichEditBox or AutoSuggestBox or
                ComboBoxItem
                || focused is ComboBox { IsDropDownOpen: true })
            {
                return;
            }

            e.Handled = this.FocusSearch();
        }

        /// <summary>
        /// Move keyboard focus to the search box and select its text, when the tools are shown.
        /// </summary>
        private bool FocusSearch()
        {
            // With the tools hidden, the key is reported as not handled.
            if (this.FeedTools.Visibility != Visibility.Visible)
            {
                return false;
            }

            // Brought into view before focusing, as the tools may be scrolled out of sight.
            this.FeedTools.StartBringIntoView();
            if (!this.FeedSearch.Focus(FocusState.Keyboard))
            {
                return false;
            }

            // Selecting the text lets the next keys replace the old query.
            this.FeedSearch.SelectAll();
            return true;
        }

        /// <summary>
        /// Handle the feed tools size changed event.
        /// </summary>
        private void OnFeedToolsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Exactly 620 counts as wide. Only crossing that width lays the tools out again.
            bool narrow = e.NewSize.Width < FeedNarrowWidth;
            if (narrow == this.feedNarrow)
            {
                return;
            }

            this.feedNarrow = narrow;
            this.LayoutTools();
        }

        /// <summary>
        /// Layout the tools.
        /// </summary>
        private void LayoutTools()
        {
            bool accounts = this.FeedAccountHost.Visibility == Visibility.Visible;
            bool shields = this.FeedShieldHost.Visibility == Visibility.Visible;

            ColumnDefinitionCollection columns = this.FeedTools.ColumnDefinitions;
            // Wide: search, account and shield share row 0 in that order. Narrow: search fills row
            // 0 and the pickers share row 1.
            columns[0].Width = new GridLength(1, GridUnitType.Star);
            if (!this.feedNarrow)
            {
                columns[1].Width = GridLength.Auto;
                columns[2].Width = GridLength.Auto;
                this.FeedTools.RowSpacing = 0;
                Place(this.FeedSearchHost, 0, 0, 1, null, null);
                Place(this.FeedAccountHost, 0, 1, 1, new Thickness(8, 0, 0, 0), this.FeedAccountBox);
                Place(this.FeedShieldHost, 0, 2, 1, new Thickness(8, 0, 0, 0), this.FeedShieldBox);
                return;
            }

            columns[1].Width = new GridLength(1, GridUnitType.Star);
            columns[2].Width = new GridLength(0);
            // Row spacing is used only when a picker sits in row 1.
            this.FeedTools.RowSpacing = accounts || shields ? 8 : 0;
            Place(this.FeedSearchHost, 0, 0, 2, null, null);
            if (accounts && shields)
            {
                Place(this.FeedAccountHost, 1, 0, 1, new Thickness(0, 0, 4, 0), this.FeedAccountBox);
                Place(this.FeedShieldHost, 1, 1, 1, new Thickness(4, 0, 0, 0), this.FeedShieldBox);
            }
            else
            {
                // With a single picker, both hosts take row 1 across both columns, and the other
                // host is collapsed.
                Place(this.FeedAccountHost, 1, 0, 2, new Thickness(0), this.FeedAccountBox);
                Place(this.FeedShieldHost, 1, 0, 2, new Thickness(0), this.FeedShieldBox);
            }
        }

        /// <summary>
        /// Put one tool in its grid cell and size its picker.
        /// </summary>
        private void Place(FrameworkElement host, int row, int column, int span,
            Thickness? margin, ComboBox? box)
        {
            Grid.SetRow(host, row);
            Grid.SetColumn(host, column);
            Grid.SetColumnSpan(host, span);
            // A null margin leaves the host's margin as it is.
            if (margin is { } offset)
            {
                host.Margin = offset;
            }

            if (box is not null)
            {
                // NaN is an automatic width, so a narrow picker stretches to its cell. Wide ones
                // take the page's FeedFilterWidth.
                box.Width = this.feedNarrow ? double.NaN : this.FeedFilterWidth;
            }
        }

        /// <summary>
        /// Initialise the waiting.
        /// </summary>
        private void InitWaiting()
        {
            this.WebRequestListHost.Child = this.webList;
            this.RestorePendingListHost.Child = this.restoreList;
            this.webApplyBadge.Apply(null, "");
            this.restoreApplyBadge.Apply(null, "");
            // The badges sit right after the apply buttons.
            this.WebRequestButtons.Children.Insert(1, this.webApplyBadge);
            this.RestorePendingButtons.Children.Insert(1, this.restoreApplyBadge);
            WrapRows.Wrap(this.WebRequestButtons, 8);
            WrapRows.Wrap(this.RestorePendingButtons, 8);
        }

        /// <summary>
        /// Paint the two request cards.
        /// </summary>
        private void PaintWaiting()
        {
            this.paintedWebRows = PaintWaitingCard(this.view.WebRequest, new WaitingParts(this.WebRequestCard, this.WebRequestBody, this.WebRequestListLabel, this.WebRequestListHost, this.webList, this.webApplyBadge, this.WebRequestApply, this.WebRequestDismiss, this.WebRequestHelp), this.paintedWebRows);
            this.paintedRestoreRows = PaintWaitingCard(this.view.RestorePending, new WaitingParts(this.RestorePendingCard, this.RestorePendingBody, this.RestorePendingListLabel, this.RestorePendingListHost, this.restoreList, this.restoreApplyBadge, this.RestorePendingApply, this.RestorePendingDismiss, this.RestorePendingHelp), this.paintedRestoreRows);
        }

        /// <summary>
        /// Paint one request card and return the roster now on screen.
        /// </summary>
        private static Items<string>? PaintWaitingCard(WaitingCardView? card, WaitingParts parts, Items<string>? painted)
        {
            // A missing card is hidden and its roster forgotten, so the roster is rewritten when
            // the card returns.
            parts.Card.Visibility = Show(card is not null);
            if (card is null)
            {
                return null;
            }

            parts.Card.CardId = card.CardId;
            parts.Card.Glyph = card.Glyph;
            parts.Card.Title = card.Title;
            parts.Body.Text = card.Body;
            AutomationProperties.SetAutomationId(parts.Body, card.BodyId);
            parts.ListLabel.Text = card.ListLabel;
            parts.ListLabel.Visibility = Show(card.HasList);
            parts.ListHost.Visibility = Show(card.HasList);
            AutomationProperties.SetAutomationId(parts.List, card.ListId);
            AutomationProperties.SetName(parts.List, card.ListLabel);
            parts.Badge.Apply(card.ApplyBadge?.Text, card.ApplyBadge?.Tip ?? string.Empty);
            AutomationProperties.SetAutomationId(parts.Apply, card.ApplyId);
            parts.Apply.Content = "Apply";
            // The card rides on the button's Tag for the apply and dismiss handlers.
            parts.Apply.Tag = card;
            parts.Apply.IsEnabled = card.ApplyEnabled;
            AutomationProperties.SetAutomationId(parts.Dismiss, card.DismissId);
            parts.Dismiss.Content = card.DismissText;
            parts.Dismiss.Tag = card;
            // Dismiss follows ButtonsEnabled, while apply follows its own ApplyEnabled.
            parts.Dismiss.IsEnabled = card.ButtonsEnabled;
            parts.Help.Text = card.Help;
            AutomationProperties.SetAutomationId(parts.Help, card.HelpId);

            // The roster is rewritten only when its rows changed.
            Items<string> roster = card.List.Rows;
            if (roster.Equals(painted))
            {
                return painted;
            }

            parts.List.SetRows(roster);
            return roster;
        }

        /// <summary>
        /// Handle the waiting apply event.
        /// </summary>
        private void OnWaitingApply(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Tag: WaitingCardView card })
            {
                _ = this.AnswerWaitingAsync(
                    model => model.ApplyWaitingAsync(card, CancellationToken.None), card);
            }
        }

        /// <summary>
        /// Handle the waiting dismiss event.
        /// </summary>
        private void OnWaitingDismiss(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Tag: WaitingCardView card })
            {
                _ = this.AnswerWaitingAsync(
                    model => model.DismissWaitingAsync(card, CancellationToken.None), card);
            }
        }

        /// <summary>
        /// Anchor the refusal to the card that was answered, which is where it is about.
        /// </summary>
        private async Task AnswerWaitingAsync(
            Func<PanelModel, Task<string>> answer,
            WaitingCardView card)
        {
            // The refusal points at the card's apply button whether apply or dismiss was pressed,
            // and the card's kind picks which card.
            await this.PressAsync(
                answer,
                card.Kind == WaitingKind.WebRequest ? this.WebRequestApply : this.RestorePendingApply,
                "Nothing was changed");
        }

        /// <summary>
        /// One card's regions: the two request cards share a paint.
        /// </summary>
        private sealed record WaitingParts(Card Card, TextBlock Body, TextBlock ListLabel, Border ListHost, BulletList List, LockBadge Badge, Button Apply, Button Dismiss, TextBlock Help);
    }
}
