using System;
using System.Runtime.InteropServices;
using Windows.Globalization;
using Windows.Media.Ocr;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Whether this device can read a screenshot's words for the after-context check.
/// OcrEngine.TryCreateFromUserProfileLanguages is null when the device has no OCR
/// language pack. A failing OCR query counts as unavailable.
/// </summary>
internal static class OcrProbe
{
    public static bool Available()
    {
        try
        {
            // Any installed recognizer language counts, even one outside the user's profile
            // languages. So a null profile engine alone does not mean unavailable.
            return OcrEngine.TryCreateFromUserProfileLanguages() is not null
                || OcrEngine.AvailableRecognizerLanguages.Count > 0;
        }
        catch (Exception e) when (e is COMException or InvalidOperationException
            or ArgumentException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
