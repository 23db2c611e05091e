namespace TalbeRia.ControlPanel;

/// <summary>
/// <para>Типизированное тело сообщения протокола: одна из записей, определённых ниже.</para>
///
/// <para>WHY: тело - закрытый набор строго типизированных записей, а не <c>object</c>/<c>dynamic</c>. Каждая запись
/// содержит только свои поля, а записи с секретами (<c>RedeemSupportCode</c>, <c>SubmitReport</c>) переопределяют
/// <c>PrintMembers</c>, чтобы <c>ToString()</c> не раскрывал секрет.</para>
/// </summary>
public abstract partial record ProtocolBody
{
    public sealed partial record UninstallAuthorizationResult;

    /// <summary>Погашение кода поддержки; переносит код-секрет.</summary>
    public sealed record RedeemSupportCode(string Code) : ProtocolBody
    {
        // WHY: параметрическая запись печатает сам код через <c>PrintMembers</c>, поэтому он переопределяется
        // без него, чтобы секрет не попал в отчёт или журнал.
        protected override bool PrintMembers(System.Text.StringBuilder builder) { builder.Append("redacted"); return true; }

        /// <summary>
        /// WHY: ToString returns fixed text and never calls PrintMembers, so the code stays hidden
        /// even if members are added or PrintMembers changes.
        /// </summary>
        public override string ToString() => "RedeemSupportCode { redacted }";
    }

    /// <summary>Результат погашения кода поддержки.</summary>
    public sealed record SupportCodeResult(SupportOutcome Result) : ProtocolBody;

    /// <summary>Подготовка обновления: пакет, преобразования, патчи, папка установки и базовые адреса служб.</summary>
    public sealed record PrepareUpdate(
        string Package,
        string Transforms,
        string? Patch,
        string? PatchRemove,
        string? InstallFolder,
        string? AuthBaseUrl,
        string? InferenceBaseUrl) : ProtocolBody;

    /// <summary>Подтверждение обновления; тело - код продукта.</summary>
    public sealed record ConfirmUpgrade(string ProductCode) : ProtocolBody;

    /// <summary>Принудительное завершение процесса браузера: <paramref name="Pid"/> и <paramref name="ProcessStart"/>
    /// определяют процесс, <paramref name="Reason"/> - причину.</summary>
    public sealed record ForceQuitBrowser(uint Pid, ulong ProcessStart, QuitReason Reason) : ProtocolBody;

    /// <summary>
    /// Request for a feedback hold by its id; the id is hidden when the record is printed.
    /// </summary>
    public sealed record GetFeedbackHold(string HoldId) : ProtocolBody
    {
        /// <summary>
        /// WHY: returning false tells the generated ToString that nothing was written, so it prints
        /// "GetFeedbackHold { }" with no stray space and the hold id never appears, as in
        /// SubmitReport.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder) => false;
    }

    /// <summary>Отправка обратной связи по удержанию.</summary>
    public sealed partial record SubmitReport(string HoldId, string Comment, bool IncludeImage, bool DidNotClose,
        string? MasterPassword = null, bool IncludeReason = false)
    {
        // WHY: параметрическая запись печатала бы заметки и мастер-пароль через <c>PrintMembers</c>, поэтому
        // он переопределяется и скрывает эти поля.
        protected override bool PrintMembers(System.Text.StringBuilder builder)
        { builder.Append("HoldId = redacted, Comment = redacted, MasterPassword = redacted"); return true; }
    }
}
