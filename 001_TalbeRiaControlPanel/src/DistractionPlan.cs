using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The steps a distraction click can lead to.
/// <c>DropPending</c> is about the selection only; the saved ways are never changed by dropping.
/// </summary>
public enum DistractionStep
{
    DropPending,
    MainOn,
    WayOff,
    BeginCategories,
    RestoreCategories,
    CategoryOn,
    CategoryOff,
    SwitchToCategories,
    SwitchToMain,
}

/// <summary>
/// The decision for one distraction click: which intent to send, when a change confirms first,
/// its before/after note, and the choice and selection the device keeps after.
/// </summary>
public sealed record DistractionPlan(
    DistractionStep Step,
    Intent.SetDistraction? Request,
    DistractionChoice Next,
    DistractionPending NextPending,
    bool Protected,
    ConfirmRequest? Confirm,
    ChangeNote? Note)
{
    /// <summary>The blocking way. Returns <c>null</c> when the click changes nothing.</summary>
    public static DistractionPlan? ForWay(DistractionState now, DistractionMode wanted)
    {
        ArgumentNullException.ThrowIfNull(now);
        var choice = now.Choice;
        // Every pending kind counts, whether FromNothing or FromMain.
        var pending = now.Pending != DistractionPending.None;
        if (wanted == DistractionMode.Main)
        {
            return choice.Mode switch
            {
                DistractionMode.Main => pending ? Drop(choice) : null,
                DistractionMode.Categories => SwitchToMain(choice),
                _ => new(DistractionStep.MainOn, new(true, ScopeFlags.AllOff), choice with { Main = true },
                         DistractionPending.None, false, null, null),
            };
        }
        if (wanted == DistractionMode.None)
        {
            if (choice.Mode != DistractionMode.None)
            {
                var off = ConfirmRequest.Danger("Turn off the Distraction Shield?",
                    "Distracting pages will stay open. Your platform blocks stay on.", "Turn off", null,
                    "Keep it on");
                // Nothing also clears the remembered categories, so a later switch to categories
                // starts empty.
                return new(DistractionStep.WayOff, new(false, ScopeFlags.AllOff), DistractionChoice.Nothing,
                    DistractionPending.None, true, off,
                    new ChangeNote("Turn off the Distraction Shield",
                                   "Distracting pages will stay open. Your platform blocks stay on."));
            }
            return pending ? Drop(choice) : null;
        }
        // Categories is already drawn ON, so the click changes nothing.
        if (pending || choice.Mode == DistractionMode.Categories) return null;
        // From OFF the categories segment is only selected until a card is turned on.
        if (choice.Mode == DistractionMode.None)
        {
            // No request is sent and the saved choice stays as it is; only the selection becomes
            // pending.
            return new(DistractionStep.BeginCategories, null, choice, DistractionPending.FromNothing,
                false, null, null);
        }
        // From the main way, remembered categories come back after a confirm.
        if (!choice.Remembered.IsUnset)
        {
            // The request carries no categories and asks for a restore. The kept choice moves
            // Remembered into Scopes and empties Remembered.
            return new(DistractionStep.RestoreCategories, new(false, ScopeFlags.AllOff, true),
                new DistractionChoice(false, choice.Remembered, ScopeFlags.AllOff),
                DistractionPending.None, true, SwitchToCategoriesConfirm(), SwitchToCategoriesNote());
        }
        // The main way stays saved and running until a card is turned on.
        return new(DistractionStep.BeginCategories, null, choice, DistractionPending.FromMain,
            false, null, null);
    }

    /// <summary>One category card, flipped. Returns <c>null</c> when the click changes nothing.</summary>
    public static DistractionPlan? ForCategory(DistractionState now, ScopeId scope, bool on)
    {
        ArgumentNullException.ThrowIfNull(now);
        var choice = now.Choice;
        if (on)
        {
            // A card that is already on gives no plan, even while a selection is pending.
            if (choice.Scopes.Has(scope)) return null;
            if (choice.Mode == DistractionMode.Main)
            {
                // Switching from the main way confirms first; the card joins the remembered
                // categories, which the request restores.
                var requestScopes = ScopeFlags.AllOff.With(scope, true);
                // Example: with News remembered and Videos clicked, the request sends Videos with
                // a restore, and the device keeps News and Videos.
                var memory = DistractionChoice.Union(requestScopes, choice.Remembered);
                return new(DistractionStep.SwitchToCategories,
                    new(false, requestScopes, true),
                    new(false, memory, ScopeFlags.AllOff),
                    DistractionPending.None, true, SwitchToCategoriesConfirm(), SwitchToCategoriesNote());
            }
            var next = choice.Scopes.With(scope, true);
            // From OFF or a pending selection this is the first card. It saves Categories and
            // clears the pending state without a confirm.
            return new(DistractionStep.CategoryOn, new(false, next, false), choice with { Scopes = next },
                DistractionPending.None, false, null, null);
        }
        // Only a card that is on in categories mode can be turned off.
        if (choice.Mode != DistractionMode.Categories || !choice.Scopes.Has(scope)) return null;
        var left = choice.Scopes.With(scope, false);
        // First throws when the card is not listed in ScopeNames.
        var name = SchedulesView.ScopeNames.First(item => item.Scope == scope).Name;
        var remove = CustomerCopy.ShieldsCategoryOffLabel(name);
        var after = CustomerCopy.ShieldsCategoryOffShieldOff(name);
        // Clearing the last category keeps the categories segment selected, pending from OFF.
        return new(DistractionStep.CategoryOff,
            new(false, left, false),
            choice with { Scopes = left },
            left.IsUnset ? DistractionPending.FromNothing : DistractionPending.None,
            true, null, new ChangeNote(remove, after));
    }

    /// <summary>The before/after note one request will show: a switch between ways gets the
    /// switch note, turning everything off gets the shield-off note, and a category turned off
    /// gets that category's note. Everything else gets no note.</summary>
    public static ChangeNote? NoteFor(Intent.SetDistraction request, DistractionChoice before)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(before);
        if (request.Main)
        {
            return before.Mode == DistractionMode.Categories ? SwitchToMainNote() : null;
        }
        if (before.Mode == DistractionMode.Main)
        {
            // From the main way, empty categories without a restore mean shield off. Anything else
            // is a switch.
            return request.Scopes.IsUnset && !request.RestoreScopes
                ? new("Turn off the Distraction Shield", "Distracting pages will stay open. Your platform blocks stay on.")
                : SwitchToCategoriesNote();
        }
        // With exactly one category on, emptying it falls through to the loop and gets that
        // category's own note.
        if (before.Mode == DistractionMode.Categories && request.Scopes.IsUnset
            && DistractionChoice.Count(before.Scopes) > 1)
        {
            // Turning off several categories at once is turning the shield off.
            return new("Turn off the Distraction Shield", "Distracting pages will stay open. Your platform blocks stay on.");
        }
        // Only the first removed card, in ScopeNames order, gets a note.
        foreach (var (scope, name) in SchedulesView.ScopeNames)
        {
            if (before.Scopes.Has(scope) && !request.Scopes.Has(scope))
            {
                return new(CustomerCopy.ShieldsCategoryOffLabel(name), CustomerCopy.ShieldsCategoryOffShieldOff(name));
            }
        }
        return null;
    }

    /// <summary>
    /// Dropping sends nothing and keeps the saved choice unchanged.
    /// </summary>
    private static DistractionPlan Drop(DistractionChoice choice) =>
        new(DistractionStep.DropPending, null, choice, DistractionPending.None, false, null, null);

    private static DistractionPlan SwitchToMain(DistractionChoice choice) =>
        new(DistractionStep.SwitchToMain, new(true, ScopeFlags.AllOff),
            new DistractionChoice(true, ScopeFlags.AllOff, choice.Scopes),
            DistractionPending.None, true,
            ConfirmRequest.Danger("Switch to Keep me productive?",
                                  "Keep me productive closes pages that are only for fun. Work, study and everyday tasks stay open.",
                                  "Switch", null,
                                  "Keep my categories"),
            SwitchToMainNote());

    private static ConfirmRequest SwitchToCategoriesConfirm() =>
        ConfirmRequest.Danger("Switch to categories?",
                              "Categories close every page of the kinds you turn on, like News or Video, for work or for fun.",
                              "Switch", null,
                              "Keep it on");

    private static ChangeNote SwitchToCategoriesNote() =>
        new("Switch to categories",
            "Categories close every page of the kinds you turn on, like News or Video, for work or for fun.");

    private static ChangeNote SwitchToMainNote() =>
        new("Switch to Keep me productive",
            "Keep me productive closes pages that are only for fun. Work, study and everyday tasks stay open.");
}
