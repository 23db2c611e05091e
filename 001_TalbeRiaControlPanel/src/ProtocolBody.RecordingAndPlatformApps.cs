using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One command or reply body.
/// </summary>
public abstract partial record ProtocolBody
{
#if false // A second copy of FeedbackHoldView; the one in ProtocolBody.HeldReports.cs is built.
    /// <summary>Body for the hold prompt.</summary>
    public sealed record FeedbackHoldView(
        string HoldId,
        string Shield,
        double? ScorePct,
        double? LinePct,
        uint? SensitivityMilli,
        string Title,
        string Url,
        string Browser,
        string Engine,
        string QuestionSetId,
        string AppVersion,
        bool ImageAvailable,
        uint ImageSecondsLeft,
        bool Problem,
        bool Youth,
        string Reason,
        IReadOnlyList<string> AlsoShields,
        bool? RetiredSecondLook
    ) : ProtocolBody;
#endif

    /// <summary>Body for action replies.</summary>
    public sealed record ReportSent(string Code) : ProtocolBody;

    /// <summary>Body for activity recording.</summary>
    public sealed record RecordActivity(
        ulong AtMs,
        string Shield,
        string Title,
        int? ScorePercent = null,
        string? Note = null,
        string? App = null
    ) : ProtocolBody
    {
        /// <summary>Keep titles out of accidental object dumps.</summary>
        protected override bool PrintMembers(
            System.Text.StringBuilder builder
        )
        {
            // Only Shield is written, so AtMs, ScorePercent, Note and App also stay out of
            // ToString output. Members added to this record stay out of it too unless appended
            // here.
            builder
                .Append("Shield = ")
                .Append(Shield)
                .Append(", Title = redacted");
            // Returning true tells the generated ToString that members were written, so it adds
            // the space before the closing brace.
            return true;
        }
    }

    /// <summary>Body for reason attachment.</summary>
    public sealed record AttachActivityReason(
        ulong AtMs,
        string Shield,
        string Title,
        string Reason
    ) : ProtocolBody
    {
        /// <summary>Keep titles and reasons out of accidental object dumps.</summary>
        protected override bool PrintMembers(
            System.Text.StringBuilder builder
        )
        {
            // AtMs is left out along with Title and Reason. Members added later are printed only
            // if appended here.
            builder
                .Append("Shield = ")
                .Append(Shield)
                .Append(", Title = redacted, Reason = redacted");
            // True makes ToString put a space before the closing brace.
            return true;
        }
    }

    /// <summary>Body for permission telemetry.</summary>
    public sealed record ReportPermissions(
        IReadOnlyList<PermissionReading> Readings
    ) : ProtocolBody;

    /// <summary>Body for early-strict state.</summary>
    public sealed record ReportEarlyIntentStrict(ulong EndsAtMs) : ProtocolBody;

    /// <summary>Body for platform app listing.</summary>
    public sealed record GetPlatformApps(IReadOnlyList<PickerApp> Apps)
        : ProtocolBody;

    /// <summary>Body for the platform app reply.</summary>
    public sealed partial record PlatformApps(
        IReadOnlyList<PlatformId?> Platforms
    ) : ProtocolBody;
}
