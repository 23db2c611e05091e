using System;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>Programs that may be suggested, each only when its file is signed by the expected maker.</summary>
public static class SuggestedApps
{
	/// <summary>The programs down there and the maker each one has to be signed by.</summary>
	public static readonly System.Collections.Generic.IReadOnlyList<System.ValueTuple<string, string>> Programs = new System.ValueTuple<string, string>[]
	{
		("Bitwarden.exe", "Bitwarden Inc."),
		("1Password.exe", "AgileBits Inc."),
		("Dashlane.exe", "Dashlane, Inc."),
		("Enpass.exe", "Sinew Software Systems"),
	};

	/// <summary>True only if the file name is one of the programs down there, ignoring case, and the signer,
	/// reduced to letters and digits, contains the expected maker.</summary>
	public static bool IsSuggested(string path, string signer)
	{
		ArgumentNullException.ThrowIfNull(path);
		// Both separators count, so "C:/x/Bitwarden.exe" and "C:\x\Bitwarden.exe" give the same
		// file name. A path with no separator is taken whole.
		string[] parts = path.Replace('/', '\\').Split('\\');
		string file = parts[parts.Length - 1].Trim();
		// A null or symbol-only signer reduces to empty, and the result is then false.
		string who = LettersAndDigits(signer);
		return file.Length > 0 && who.Length > 0 && Programs.Any(program =>
			string.Equals(program.Item1, file, StringComparison.OrdinalIgnoreCase)
			&& who.Contains(LettersAndDigits(program.Item2), StringComparison.Ordinal));
	}

	/// <summary>
	/// Non-ASCII characters are dropped. "Dashlane, Inc." and "DASHLANE INC" both become
	/// "dashlaneinc", and a longer signer that contains the maker still matches.
	/// </summary>
	private static string LettersAndDigits(string text) =>
		new string((text ?? string.Empty).Where(char.IsAsciiLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
