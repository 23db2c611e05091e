using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>The panel's sign-in state: what the person has typed, what the words look like, where we are.</summary>
public sealed record SignInDraft
{
    /// <summary>A panel with nothing typed: nobody signed in, no pairing waiting, no restore underway.</summary>
    public static SignInDraft Idle { get; } = new();

    /// <summary>Which of the two forms the panel is on.</summary>
    public SignInEntry Entry { get; init; } = SignInEntry.Email;

    /// <summary>What the person has typed in the email box, exactly as typed.</summary>
    public string Email { get; init; } = string.Empty;

    /// <summary>What the person has typed in the words box.</summary>
    public string Pairing { get; init; } = string.Empty;

    /// <summary>Whether the view has submitted a request and is waiting for the UI service's answer.</summary>
    public bool Sending { get; init; }

    /// <summary>The panel's own last word on a request it made, before the UI service's answer.</summary>
    public string Error { get; init; } = string.Empty;

    /// <summary>The words-box hint in force.</summary>
    public IReadOnlyList<string> Words { get; init; } = Array.Empty<string>();

    /// <summary>The signed-in account's email, masked; empty until someone signs in.</summary>
    public string EmailMasked { get; init; } = string.Empty;

    /// <summary>When the UI service sent the code, or none when it has not said.</summary>
    public DateTimeOffset? SentAt { get; init; }

    /// <summary>Whether we have ever heard from the UI service; until then nothing drawn is true.</summary>
    public bool Seen { get; init; }

    /// <summary>The six-digit code the UI service last offered, if any is waiting.</summary>
    public string Code { get; init; } = string.Empty;

    /// <summary>The code that was already submitted, if any.</summary>
    public string Submitted { get; init; } = string.Empty;

    /// <summary>The code this process already put on the system clipboard, remembered so a refresh does not redo it.</summary>
    public string Clipboard { get; init; } = string.Empty;

    /// <summary>When the account was signed in, or none.</summary>
    public DateTimeOffset? SignedInAt { get; init; }

    /// <summary>The signed-in account's name and email.</summary>
    public AccountInfo Account { get; init; } = AccountInfo.Empty;

    /// <summary>How far loading the account has got.</summary>
    public AccountLoad Load { get; init; } = AccountLoad.Idle;

    /// <summary>Whether the rename form is open.</summary>
    public bool Renaming { get; init; }

    /// <summary>The name as typed on the rename form.</summary>
    public string RenameText { get; init; } = string.Empty;

    /// <summary>Whether the view has clicked an action the UI service has not yet answered.</summary>
    public bool Busy { get; init; }

    /// <summary>The panel's own last word on an action it has not seen succeed, before the UI service's answer.</summary>
    public string ActionError { get; init; } = string.Empty;

    /// <summary>The restore choice in progress.</summary>
    public RestoreChoiceState Choice { get; init; } = RestoreChoiceState.Idle;

    /// <summary>The pairing code offered for adding another device.</summary>
    public PairingDraft AddDevice { get; init; }

    /// <summary>Prints the state without typed text, codes or account details.</summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Defining PrintMembers makes the record's ToString print only these members. Typed email
        // and words, codes, clipboard text and account details therefore stay out of logs and
        // debugger text. A property added later is left out until it is listed here. Error and
        // ActionError are printed because they hold the panel's own words rather than typed text.
        // AddDevice prints through its own PrintMembers, which also leaves out its code, and a
        // null AddDevice prints as nothing.
        builder.Append("Entry = ").Append(Entry)
            .Append(", Sending = ").Append(Sending)
            .Append(", Error = ").Append(Error)
            .Append(", Seen = ").Append(Seen)
            .Append(", Load = ").Append(Load)
            .Append(", Busy = ").Append(Busy)
            .Append(", ActionError = ").Append(ActionError)
            .Append(", AddDevice = ").Append(AddDevice);
        // True tells ToString that members were written, so it closes with a space before the
        // brace.
        return true;
    }
}
