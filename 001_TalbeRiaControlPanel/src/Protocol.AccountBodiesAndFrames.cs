using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The closed union of every one-shot body exchanged between panel and guardian.
/// </summary>
public abstract partial record ProtocolBody
{
    /// <summary>Starts sign-in: the word sequence, the masked email and the time left in seconds.</summary>
    public sealed partial record SignInStarted(IReadOnlyList<string> Words, string EmailMasked, uint ExpiresInS) : ProtocolBody;
    /// <summary>The code completing sign-in. The code is kept out of the printed form.</summary>
    public sealed record SignInPair(string Code) : ProtocolBody
    {
        /// <summary>
        /// Returning false leaves the printed form as the type name with empty braces, so the code
        /// never reaches logs or ToString output.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            return false;
        }
    }
    /// <summary>Asks for the account snapshot. No parameters.</summary>
    public sealed record GetAccount : ProtocolBody
    {
        /// <summary>
        /// Private so callers share Instance; record equality still treats any copy made with a
        /// with-expression as equal to it.
        /// </summary>
        private GetAccount()
        {
        }

        /// <summary>The singleton body for this variant. A body that names no payload fields is one value by construction.</summary>
        public static GetAccount Instance { get; } = new();
    }
    /// <summary>The account snapshot answering GetAccount.</summary>
    public sealed record Account(AccountInfo Info) : ProtocolBody;
    /// <summary>Asks for a fresh pairing code. No parameters.</summary>
    public sealed record CreatePairingCode : ProtocolBody
    {
        private CreatePairingCode()
        {
        }

        /// <summary>The singleton body for this variant. A body that names no payload fields is one value by construction.</summary>
        public static CreatePairingCode Instance { get; } = new();
    }
    /// <summary>The minted pairing code and its lifetime in seconds. Only the lifetime is printed.</summary>
    public sealed record PairingCode(string Code, uint ExpiresInS) : ProtocolBody
    {
        /// <summary>
        /// Prints only the lifetime and leaves out Code. Returning true makes the record's ToString
        /// add a space before the closing brace.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);
            builder.Append("ExpiresInS = ").Append(ExpiresInS);
            return true;
        }
    }
    /// <summary>Asks for the settings export. No parameters.</summary>
    public sealed record ExportSettings : ProtocolBody
    {
        private ExportSettings()
        {
        }

        /// <summary>The singleton body for this variant. A body that names no payload fields is one value by construction.</summary>
        public static ExportSettings Instance { get; } = new();
    }
    /// <summary>The exported settings contents. The contents are kept out of the printed form.</summary>
    public sealed record SettingsFile(string Contents) : ProtocolBody
    {
        /// <summary>
        /// Returning false keeps the settings contents out of ToString output.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            return false;
        }
    }
}

/// <summary>The result of one frame decode.</summary>
public readonly struct DecodeResult<T> where T : class
{
    private DecodeResult(T value, string error)
    {
        Value = value;
        Error = error;
    }

    /// <summary>The decoded value; meaningful iff <c>IsOk</c>.</summary>
    public T Value { get; }

    /// <summary>The decode failure's kind string; null iff <c>IsOk</c>.</summary>
    public string Error { get; }

    /// <summary>True exactly when <c>Error</c> is null.</summary>
    public bool IsOk => Error is null;

    /// <summary>
    /// A null error is what marks success, so Value is the only data this carries.
    /// </summary>
    public static DecodeResult<T> Ok(T value) => new(value, null!);
    /// <summary>
    /// The error must be non-null; a null kind string would make the result read as success.
    /// </summary>
    public static DecodeResult<T> Fail(string error) => new(null!, error);
}

/// <summary>One frame's shape on the panel stream.</summary>
public readonly record struct FrameSplit(FrameSplitKind Kind, int Length);
