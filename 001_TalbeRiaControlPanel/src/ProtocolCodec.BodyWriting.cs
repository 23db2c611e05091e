/*
 * Turns each ProtocolBody variant into one JSON object on a shared Utf8JsonWriter, for messages
 * going either way between agent, panel and service. WriteBody opens the object, writes a "type"
 * string that names the variant, adds that variant's fields, then closes the object. Nested values
 * and enum names come from helpers in the same partial class (WriteIntent, WriteOutcome,
 * WriteWait, ReasonName and others), and all of them write into the same writer at its current
 * position. Optional members are left out of the JSON when absent, and are not written as null.
 * Variants not matched here go to WriteSignInBody, and if that also declines them an
 * InvalidOperationException carrying Malformed is thrown.
 */
using System;
using System.Buffers;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Writes exactly one JSON value: the object for body. Because of that, the caller can place it
    /// at the top level or straight after a property name. The writer must be positioned where a
    /// value is allowed. If it is not, Utf8JsonWriter throws, unless validation was turned off in
    /// its options.
    /// </summary>
    private static void WriteBody(Utf8JsonWriter writer, ProtocolBody body)
    {
        writer.WriteStartObject();
        switch (body)
        {
            case ProtocolBody.Hello hello:
                writer.WriteString("type", "hello");
                // Only the Agent role maps to "agent". Every other ClientRole value is written as
                // "panel".
                writer.WriteString("client", hello.Client == ClientRole.Agent ? "agent" : "panel");
                writer.WriteNumber("version", hello.Version);
                break;
            // Requests that carry no data write only their "type", so GetStatus becomes
            // {"type":"get_status"}.
            case ProtocolBody.GetStatus: writer.WriteString("type", "get_status"); break;
            case ProtocolBody.GetPolicy: writer.WriteString("type", "get_policy"); break;
            case ProtocolBody.AgentEvent ev:
                writer.WriteString("type", "agent_event");
                writer.WriteString("kind", EventName(ev.Kind));
                // The three counters go into a nested object, for example
                // "counts":{"closed":2,"tamper":0,"scans":5}, not as flat fields beside "kind".
                writer.WritePropertyName("counts");
                writer.WriteStartObject();
                writer.WriteNumber("closed", ev.Counts.Closed);
                writer.WriteNumber("tamper", ev.Counts.Tamper);
                writer.WriteNumber("scans", ev.Counts.Scans);
                writer.WriteEndObject();
                break;
            case ProtocolBody.IntentBody ib:
                writer.WriteString("type", "intent");
                // The property name is already written here, so WriteIntent has to write exactly
                // one value. If it wrote more, or nothing, the JSON would be left unbalanced.
                writer.WritePropertyName("intent");
                WriteIntent(writer, ib.Intent);
                break;
            case ProtocolBody.Welcome welcome:
                writer.WriteString("type", "welcome");
                writer.WriteString("session_sid", welcome.SessionSid);
                writer.WriteNumber("protocol", welcome.Protocol);
                writer.WriteString("service_version", welcome.ServiceVersion);
                break;
            // This case writes no "type" of its own. Everything inside the open object for a
            // status body comes from WriteStatus.
            case ProtocolBody.StatusBody status: WriteStatus(writer, status.Status); break;
            case ProtocolBody.PolicyBody policy:
                writer.WriteString("type", "policy");
                writer.WriteString("bundle", policy.Bundle);
                break;
            case ProtocolBody.Ack: writer.WriteString("type", "ack"); break;
            case ProtocolBody.IntentResult result:
                writer.WriteString("type", "intent_result");
                writer.WritePropertyName("result");
                // WriteOutcome supplies the value of "result". The fields that follow are siblings
                // of "result", not part of it.
                WriteOutcome(writer, result.Result);
                // An empty Path is left out, so a result with no path has no "path" key at all,
                // rather than "path":"".
                if (result.Path.Length > 0) writer.WriteString("path", result.Path);
                // WriteImportResult is called without a property name in front of it. Anything it
                // writes therefore lands as extra properties on this intent_result object.
                WriteImportResult(writer, result);
                break;
            case ProtocolBody.GetSession: writer.WriteString("type", "get_session"); break;
            case ProtocolBody.UsageReport report:
                writer.WriteString("type", "usage_report");
                writer.WritePropertyName("calls");
                writer.WriteStartArray();
                // Each usage call becomes its own object inside the "calls" array. An empty Calls
                // list still writes "calls":[], so the key is always present.
                foreach (var call in report.Calls)
                {
                    writer.WriteStartObject();
                    writer.WriteString("provider", call.Provider);
                    writer.WriteNumber("input_tokens", call.InputTokens);
                    writer.WriteNumber("estimated_cost_micro_usd", call.EstimatedCostMicroUsd);
                    writer.WriteNumber("ts", call.Ts);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                break;
            case ProtocolBody.SessionBody session:
                writer.WriteString("type", "session");
                writer.WriteString("ticket", session.Ticket);
                // The token property is written only when Jwt is non-null. "ticket", "expires_at"
                // and the nested "provider" object are always written.
                if (session.Jwt is not null) writer.WriteString("deepinfra_jwt", session.Jwt);
                writer.WriteNumber("expires_at", session.ExpiresAt);
                writer.WritePropertyName("provider");
                writer.WriteStartObject();
                writer.WriteString("kind", session.Provider.Kind);
                writer.WriteString("base_url", session.Provider.BaseUrl);
                writer.WriteString("fallback", session.Provider.Fallback);
                writer.WriteEndObject();
                break;
            case ProtocolBody.OpenSession open:
                writer.WriteString("type", "open_session");
                writer.WritePropertyName("credential");
                writer.WriteStartObject();
                // The credential is written as a nested object with a "kind" tag. A credential
                // that is neither Password nor PartnerCode throws here, after "credential" has
                // already been opened, so the output is left unfinished and the exception reaches
                // the caller.
                switch (open.Credential)
                {
                    case Credential.Password password:
                        writer.WriteString("kind", "password");
                        writer.WriteString("password", password.Value);
                        break;
                    case Credential.PartnerCode code:
                        writer.WriteString("kind", "partner_code");
                        writer.WriteString("code", code.Value);
                        break;
                    default: throw new InvalidOperationException(Malformed);
                }
                writer.WriteEndObject();
                break;
            case ProtocolBody.Relock: writer.WriteString("type", "relock"); break;
            case ProtocolBody.StartUnlockWait start:
                writer.WriteString("type", "start_unlock_wait");
                // The password is written as given, with no change.
                writer.WriteString("password", start.Password);
                break;
            case ProtocolBody.ActivateUnlockWait:
                writer.WriteString("type", "activate_unlock_wait");
                break;
            case ProtocolBody.CancelUnlockWait:
                writer.WriteString("type", "cancel_unlock_wait");
                break;
            case ProtocolBody.RequestPartnerCode:
                writer.WriteString("type", "request_partner_code");
                break;
            case ProtocolBody.RequestRecoveryCode:
                writer.WriteString("type", "request_recovery_code");
                break;
            case ProtocolBody.ResendPartnerInvite:
                writer.WriteString("type", "resend_partner_invite");
                break;
            case ProtocolBody.CancelPartnerInvite:
                writer.WriteString("type", "cancel_partner_invite");
                break;
            case ProtocolBody.SetPassword set:
                writer.WriteString("type", "set_password");
                writer.WriteString("password", set.Password);
                break;
            case ProtocolBody.ChangePassword change:
                writer.WriteString("type", "change_password");
                writer.WriteString("current", change.Current);
                writer.WriteString("new_password", change.NewPassword);
                break;
            case ProtocolBody.ResetPassword reset:
                writer.WriteString("type", "reset_password");
                writer.WriteString("code", reset.Code);
                writer.WriteString("new_password", reset.NewPassword);
                break;
            case ProtocolBody.SetPartner partner:
                writer.WriteString("type", "set_partner");
                writer.WriteString("name", partner.Name);
                writer.WriteString("email", partner.Email);
                // The property name and value go to WriteOptionalText, and that helper decides how
                // to write an optional text value. The same helper is used for the password of
                // remove_partner and switch_recovery_to_account.
                WriteOptionalText(writer, "password", partner.Password);
                break;
            case ProtocolBody.RemovePartner remove:
                writer.WriteString("type", "remove_partner");
                WriteOptionalText(writer, "password", remove.Password);
                break;
            case ProtocolBody.SwitchRecoveryToAccount switchAccount:
                writer.WriteString("type", "switch_recovery_to_account");
                WriteOptionalText(writer, "password", switchAccount.Password);
                break;
            case ProtocolBody.ArmUlysses armed:
                writer.WriteString("type", "arm_ulysses");
                // end_unix_ms is written as the raw number held in EndUnixMs.
                writer.WriteNumber("end_unix_ms", armed.EndUnixMs);
                break;
            case ProtocolBody.UnlockWaitBody status:
                writer.WriteString("type", "unlock_wait");
                // A null Wait leaves out the "wait" key entirely, giving just
                // {"type":"unlock_wait"}. Otherwise WriteWait writes the nested object.
                if (status.Wait is { } wait)
                {
                    writer.WritePropertyName("wait");
                    WriteWait(writer, wait);
                }
                break;
            case ProtocolBody.SessionResult result:
                writer.WriteString("type", "session_result");
                writer.WritePropertyName("result");
                writer.WriteStartObject();
                // The session outcome is tagged by "outcome" inside a nested "result" object. Only
                // "opened" carries scope and remaining_ms, and only "refused" carries a reason. An
                // outcome type not listed here throws Malformed.
                switch (result.Result)
                {
                    case SessionOutcome.Opened opened:
                        writer.WriteString("outcome", "opened");
                        // ScopeWireName turns the scope enum into the string sent on the wire.
                        writer.WriteString("scope", ScopeWireName(opened.Scope));
                        writer.WriteNumber("remaining_ms", opened.RemainingMs);
                        break;
                    case SessionOutcome.Closed: writer.WriteString("outcome", "closed"); break;
                    case SessionOutcome.Refused refused:
                        writer.WriteString("outcome", "refused");
                        writer.WriteString("reason", ReasonName(refused.Reason));
                        break;
                    default: throw new InvalidOperationException(Malformed);
                }
                writer.WriteEndObject();
                break;
            case ProtocolBody.MailResult mail:
                writer.WriteString("type", "mail_result");
                writer.WriteBoolean("sent", mail.Sent);
                // "reason" appears only when Reason has a value. A successful send with no reason
                // gives {"type":"mail_result","sent":true}.
                if (mail.Reason is { } mailReason) writer.WriteString("reason", ReasonName(mailReason));
                break;
            // The request carries nothing except its type string.
            case ProtocolBody.UninstallAuthorization:
                writer.WriteString("type", "uninstall_authorization");
                break;
            // The result reuses the request's type string "uninstall_authorization". It differs in
            // the JSON only by its "outcome" field and an optional "token".
            case ProtocolBody.UninstallAuthorizationResult grant:
                writer.WriteString("type", "uninstall_authorization");
                // Allowed maps to "allowed", and every other UninstallOutcome value maps to
                // "locked".
                writer.WriteString("outcome", grant.Outcome == UninstallOutcome.Allowed ? "allowed" : "locked");
                // The token is written only when it is non-null and has at least one character. A
                // null token and an empty token both leave out the key.
                if (grant.Token is { Length: > 0 } token) writer.WriteString("token", token);
                break;
            case ProtocolBody.RedeemSupportCode redeem:
                writer.WriteString("type", "redeem_support_code");
                writer.WriteString("code", redeem.Code);
                break;
            case ProtocolBody.PrepareUpdate prepare:
                writer.WriteString("type", "prepare_update");
                // All seven update fields are written as strings every time, with no presence
                // checks.
                writer.WriteString("package", prepare.Package);
                writer.WriteString("transforms", prepare.Transforms);
                writer.WriteString("patch", prepare.Patch);
                writer.WriteString("patch_remove", prepare.PatchRemove);
                writer.WriteString("install_folder", prepare.InstallFolder);
                writer.WriteString("auth_base_url", prepare.AuthBaseUrl);
                writer.WriteString("inference_base_url", prepare.InferenceBaseUrl);
                break;
            case ProtocolBody.ConfirmUpgrade upgrade:
                writer.WriteString("type", "confirm_upgrade");
                writer.WriteString("product_code", upgrade.ProductCode);
                break;
            case ProtocolBody.ForceQuitBrowser quit:
                writer.WriteString("type", "force_quit_browser");
                // The pid is written together with process_start, so both numbers travel as a
                // pair.
                writer.WriteNumber("pid", quit.Pid);
                writer.WriteNumber("process_start", quit.ProcessStart);
                writer.WriteString("reason", QuitReasonName(quit.Reason));
                break;
            case ProtocolBody.GetFeedbackHold held:
                writer.WriteString("type", "get_feedback_hold");
                writer.WriteString("hold_id", held.HoldId);
                break;
            case ProtocolBody.SubmitReport submit:
                writer.WriteString("type", "submit_report");
                writer.WriteString("hold_id", submit.HoldId);
                writer.WriteString("comment", submit.Comment);
                writer.WriteBoolean("include_image", submit.IncludeImage);
                writer.WriteBoolean("did_not_close", submit.DidNotClose);
                // include_reason is written only when it is true. A false value is left out, not
                // sent as false.
                if (submit.IncludeReason) writer.WriteBoolean("include_reason", true);
                // master_password is left out when null. An empty string is still written.
                if (submit.MasterPassword is { } submitMasterPassword)
                    writer.WriteString("master_password", submitMasterPassword);
                break;
            case ProtocolBody.CancelReport cancel:
                writer.WriteString("type", "cancel_report");
                writer.WriteString("hold_id", cancel.HoldId);
                break;
            case ProtocolBody.GetReportPreview preview:
                writer.WriteString("type", "get_report_preview");
                writer.WriteString("hold_id", preview.HoldId);
                writer.WriteBoolean("clear", preview.Clear);
                // As with submit_report, the master password is written only when one is given.
                if (preview.MasterPassword is { } masterPassword)
                    writer.WriteString("master_password", masterPassword);
                break;
            case ProtocolBody.PutReportPreview targeted:
                writer.WriteString("type", "put_report_preview");
                writer.WriteString("hold_id", targeted.HoldId);
                writer.WriteString("jpeg_base64", targeted.JpegBase64);
                break;
            case ProtocolBody.ReportPreview available:
                writer.WriteString("type", "report_preview");
                writer.WriteString("hold_id", available.HoldId);
                writer.WriteString("jpeg_base64", available.JpegBase64);
                writer.WriteNumber("width", available.Width);
                writer.WriteNumber("height", available.Height);
                writer.WriteBoolean("blurred", available.Blurred);
                writer.WriteBoolean("can_reveal", available.CanReveal);
                // Delay maps to "delay", and every other RevealBlocked value maps to "tier2". The
                // key is left out when RevealBlocked is null.
                if (available.RevealBlocked is { } blocked)
                    writer.WriteString("reveal_blocked",
                        blocked == RevealBlocked.Delay ? "delay" : "tier2");
                break;
            case ProtocolBody.FeedbackHoldView view:
                writer.WriteString("type", "feedback_hold_view");
                writer.WriteString("hold_id", view.HoldId);
                writer.WriteString("shield", view.Shield);
                // Each nullable number is written only when it has a value. A view with ScorePct
                // 87 and LinePct null gets "score_pct":87 and no "line_pct" key.
                if (view.ScorePct is { } score) writer.WriteNumber("score_pct", score);
                if (view.LinePct is { } line) writer.WriteNumber("line_pct", line);
                if (view.SensitivityMilli is { } sensitivity) writer.WriteNumber("sensitivity_milli", sensitivity);
                writer.WriteString("title", view.Title);
                if (view.Url is { } url) writer.WriteString("url", url);
                writer.WriteString("browser", view.Browser);
                writer.WriteString("engine", view.Engine);
                writer.WriteString("question_set_id", view.QuestionSetId);
                // The JSON key is "second_look", while the member it is read from is
                // RetiredSecondLook.
                if (view.RetiredSecondLook is { } second) writer.WriteBoolean("second_look", second);
                writer.WriteString("app_version", view.AppVersion);
                writer.WriteBoolean("image_available", view.ImageAvailable);
                writer.WriteNumber("image_seconds_left", view.ImageSecondsLeft);
                writer.WriteBoolean("problem", view.Problem);
                writer.WriteBoolean("youth", view.Youth);
                // also_shields is written only when the list exists and has at least one entry, so
                // an empty list and a null list both leave out the key.
                if (view.AlsoShields is { Count: > 0 } also)
                {
                    writer.WritePropertyName("also_shields");
                    writer.WriteStartArray();
                    foreach (var entry in view.AlsoShields) writer.WriteStringValue(entry);
                    writer.WriteEndArray();
                }
                if (view.Reason is { } reason) writer.WriteString("reason", reason);
                break;
            case ProtocolBody.AttachActivityReason attach:
                writer.WriteString("type", "attach_activity_reason");
                writer.WriteNumber("at_ms", attach.AtMs);
                writer.WriteString("shield", attach.Shield);
                writer.WriteString("title", attach.Title);
                writer.WriteString("reason", attach.Reason);
                break;
            case ProtocolBody.ReportPermissions permissions:
                writer.WriteString("type", "report_permissions");
                writer.WritePropertyName("readings");
                // The property name is written before WritePermissionList is called, so that
                // helper has to write exactly one value, such as an array. WritePickerApps and
                // WritePlatformList below are used the same way.
                WritePermissionList(writer, permissions.Readings);
                break;
            case ProtocolBody.ReportEarlyIntentStrict strict:
                writer.WriteString("type", "report_early_intent_strict");
                writer.WriteNumber("ends_at_ms", strict.EndsAtMs);
                break;
            case ProtocolBody.GetPlatformApps picker:
                writer.WriteString("type", "get_platform_apps");
                writer.WritePropertyName("apps");
                WritePickerApps(writer, picker.Apps);
                break;
            case ProtocolBody.PlatformApps apps:
                writer.WriteString("type", "platform_apps");
                writer.WritePropertyName("platforms");
                WritePlatformList(writer, apps.Platforms);
                break;
            case ProtocolBody.ReportSent sent:
                writer.WriteString("type", "report_sent");
                writer.WriteString("code", sent.Code);
                break;
            case ProtocolBody.RecordActivity record:
                writer.WriteString("type", "record_activity");
                writer.WriteNumber("at_ms", record.AtMs);
                writer.WriteString("shield", record.Shield);
                writer.WriteString("title", record.Title);
                // Score, note and app are each optional, and each is left out when null. at_ms,
                // shield and title are always written.
                if (record.ScorePercent is { } recordScore) writer.WriteNumber("score_percent", recordScore);
                if (record.Note is { } recordNote) writer.WriteString("note", recordNote);
                if (record.App is { } recordApp) writer.WriteString("app", recordApp);
                break;
            case ProtocolBody.GetActivity activity:
                writer.WriteString("type", "get_activity");
                // Both fields are optional. A request with neither gives just
                // {"type":"get_activity"}.
                if (activity.KnownRevision is { } known) writer.WriteNumber("known_revision", known);
                if (activity.BeforeMs is { } before) writer.WriteNumber("before_ms", before);
                break;
            case ProtocolBody.ActivityUnchanged unchanged:
                writer.WriteString("type", "activity_unchanged");
                writer.WriteNumber("revision", unchanged.Revision);
                break;
            case ProtocolBody.Activity page:
                writer.WriteString("type", "activity");
                writer.WritePropertyName("rows");
                writer.WriteStartArray();
                // Each row becomes one object. score_percent, note and confidence appear only when
                // they have a value, while account_sid and tag are always written.
                foreach (var row in page.Rows)
                {
                    writer.WriteStartObject();
                    writer.WriteNumber("at_ms", row.AtMs);
                    writer.WriteString("shield", row.Shield);
                    writer.WriteString("title", row.Title);
                    if (row.ScorePercent is { } pct) writer.WriteNumber("score_percent", pct);
                    if (row.Note is { } rowNote) writer.WriteString("note", rowNote);
                    writer.WriteString("account_sid", row.AccountSid);
                    writer.WriteString("tag", row.Tag);
                    if (row.Confidence is { } confidence) writer.WriteString("confidence", confidence);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                // cleared_through_ms and revision follow the rows array. They are written on every
                // activity page, including a page with no rows.
                writer.WriteNumber("cleared_through_ms", page.ClearedThroughMs);
                writer.WriteNumber("revision", page.Revision);
                // "more" is written only when it is true. When there is no further page, the key
                // is missing, not false.
                if (page.More) writer.WriteBoolean("more", true);
                break;
            case ProtocolBody.CheckYouthWording wording:
                writer.WriteString("type", "check_youth_wording");
                writer.WriteString("profile_id", wording.ProfileId);
                writer.WriteString("allowed", wording.Allowed);
                writer.WriteString("forbidden", wording.Forbidden);
                break;
            case ProtocolBody.YouthWordingResult wordingResult:
                writer.WriteString("type", "youth_wording_result");
                writer.WritePropertyName("result");
                writer.WriteStartObject();
                // The wording result uses the same "outcome" tagging as the other nested results
                // here. Only "suggested" carries allowed and forbidden, and only "refused" carries
                // a reason.
                switch (wordingResult.Result)
                {
                    case WordingOutcome.Suggested suggested:
                        writer.WriteString("outcome", "suggested");
                        writer.WriteString("allowed", suggested.Allowed);
                        writer.WriteString("forbidden", suggested.Forbidden);
                        break;
                    case WordingOutcome.NoSuggestion:
                        writer.WriteString("outcome", "no_suggestion");
                        break;
                    case WordingOutcome.Refused refused:
                        writer.WriteString("outcome", "refused");
                        writer.WriteString("reason", WordingRefusalName(refused.Reason));
                        // retry_after_s is written only when RetryAfterS has a value. A refusal
                        // without it carries just "outcome" and "reason".
                        if (refused.RetryAfterS is { } seconds)
                            writer.WriteNumber("retry_after_s", seconds);
                        break;
                    default: throw new InvalidOperationException(Malformed);
                }
                writer.WriteEndObject();
                break;
            case ProtocolBody.TidyAboutItem tidy:
                writer.WriteString("type", "tidy_about_item");
                writer.WriteString("text", tidy.Text);
                break;
            case ProtocolBody.AboutTidyResult aboutTidy:
                writer.WriteString("type", "about_tidy_result");
                writer.WritePropertyName("result");
                writer.WriteStartObject();
                switch (aboutTidy.Result)
                {
                    case TidyOutcome.Suggested suggested:
                        writer.WriteString("outcome", "suggested");
                        writer.WriteString("text", suggested.Text);
                        break;
                    case TidyOutcome.NoSuggestion:
                        writer.WriteString("outcome", "no_suggestion");
                        break;
                    case TidyOutcome.Refused refused:
                        writer.WriteString("outcome", "refused");
                        // The tidy refusal reuses WordingRefusalName, so its reason strings come
                        // from the same mapping as youth_wording_result.
                        writer.WriteString("reason", WordingRefusalName(refused.Reason));
                        if (refused.RetryAfterS is { } seconds)
                            writer.WriteNumber("retry_after_s", seconds);
                        break;
                    default: throw new InvalidOperationException(Malformed);
                }
                writer.WriteEndObject();
                break;
            case ProtocolBody.SupportCodeResult code:
                writer.WriteString("type", "support_code_result");
                writer.WritePropertyName("result");
                writer.WriteStartObject();
                // An applied support code reports its kind, and a refused one reports its reason.
                // Any other outcome type throws Malformed.
                switch (code.Result)
                {
                    case SupportOutcome.Applied applied:
                        writer.WriteString("outcome", "applied");
                        writer.WriteString("kind", SupportKindName(applied.Kind));
                        break;
                    case SupportOutcome.Refused refused:
                        writer.WriteString("outcome", "refused");
                        writer.WriteString("reason", ReasonName(refused.Reason));
                        break;
                    default: throw new InvalidOperationException(Malformed);
                }
                writer.WriteEndObject();
                break;
            case ProtocolBody.ErrorBody error:
                writer.WriteString("type", "error");
                writer.WriteString("code", ErrorName(error.Code));
                // The error code is always written. The reason is added only when present, for
                // example {"type":"error","code":...} when there is none.
                if (error.Reason is { } errorReason)
                    writer.WriteString("reason", ReasonName(errorReason));
                break;
            default:
                // Every variant not matched above is handed to WriteSignInBody. If it returns
                // false, no writer accepted the body, and the method throws rather than write an
                // object with no type.
                if (!WriteSignInBody(writer, body))
                    throw new InvalidOperationException(Malformed);
                break;
        }
        // Closes the object opened at the start. This runs only when no branch threw.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes the unlock-wait state as one nested JSON object. The caller writes the property name
    /// before calling it.
    /// </summary>
    private static void WriteWait(Utf8JsonWriter writer, UnlockWait wait)
    {
        writer.WriteStartObject();
        writer.WriteNumber("remaining_ms", wait.RemainingMs);
        // WaitPhaseName turns the phase enum into its wire string.
        writer.WriteString("phase", WaitPhaseName(wait.Phase));
        // WriteFlag is given the "paused" name and value, and that helper decides how the flag
        // appears in the JSON.
        WriteFlag(writer, "paused", wait.Paused);
        // lapses_in_ms is left out when LapsesInMs is null. remaining_ms and phase are always
        // written.
        if (wait.LapsesInMs is { } lapsesInMs)
            writer.WriteNumber("lapses_in_ms", lapsesInMs);
        writer.WriteEndObject();
    }
}
