using System.Collections.Generic;
using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>Typed protocol payloads for utility requests.</summary>
public abstract partial record ProtocolBody
{
	/// <summary>Submit a held report for review.</summary>
	public sealed partial record SubmitReport : ProtocolBody;

	/// <summary>Delete a held report without filing it.</summary>
	public sealed record CancelReport(string HoldId) : ProtocolBody
	{
		protected override bool PrintMembers(StringBuilder builder)
		{
			// Returning false leaves ToString with no members, so a logged cancel prints only
			// "CancelReport { }" and never shows the hold id.
			return false;
		}
	}

	/// <summary>Read the held report's image, blurred unless a clear one is asked for.</summary>
	public sealed record GetReportPreview(string HoldId, bool Clear, string? MasterPassword = null) : ProtocolBody
	{
		protected override bool PrintMembers(StringBuilder builder)
		{
			// Clear is the only real value printed. The hold id and password always appear as
			// fixed text, even when the password is null.
			builder.Append("Clear = ").Append(Clear).Append(", HoldId = redacted, MasterPassword = redacted");
			return true;
		}
	}

	/// <summary>Replace the held report's image.</summary>
	public sealed record PutReportPreview(string HoldId, string JpegBase64) : ProtocolBody
	{
		protected override bool PrintMembers(StringBuilder builder)
		{
			// Both the hold id and the base64 image are left out of ToString.
			return false;
		}
	}

	/// <summary>Carry the engine's answer back to the utility.</summary>
	public sealed record ReportPreview(string HoldId, string JpegBase64, int Width, int Height, bool Blurred, bool CanReveal, RevealBlocked? RevealBlocked = default) :
		ProtocolBody
	{
		protected override bool PrintMembers(StringBuilder builder)
		{
			// A null RevealBlocked appends nothing, leaving "RevealBlocked = ".
			builder.Append("Width = ").Append(Width).Append(", Height = ").Append(Height).Append(", Blurred = ").Append(Blurred).Append(", CanReveal = ").Append(CanReveal).Append(", RevealBlocked = ").Append(RevealBlocked);
			return true;
		}
	}

	/// <summary>Summary of a held report for the review window.</summary>
	public sealed partial record FeedbackHoldView(string HoldId, string Shield, double? ScorePct, double? LinePct, uint? SensitivityMilli, string Title, string Url, string Browser, string Engine, string QuestionSetId, string AppVersion, bool ImageAvailable, uint ImageSecondsLeft, bool Problem, bool Youth, string? Reason = null, IReadOnlyList<string>? AlsoShields = null, bool? RetiredSecondLook = null) :
		ProtocolBody
	{
		protected override bool PrintMembers(StringBuilder builder)
		{
			// Every field other than Shield is left out or shown as fixed text.
			builder.Append("Shield = ").Append(Shield).Append(", Title = redacted, Url = redacted");
			return true;
		}
	}
}
