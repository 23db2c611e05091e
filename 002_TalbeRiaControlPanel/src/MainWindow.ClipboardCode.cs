using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel;

/// The Control Panel window.
public sealed partial class MainWindow : Window
{
    /// Offer the clipboard's text to the sign-in page while it is waiting for a code.
    /// A clipboard that cannot be read offers nothing.
    private async Task OfferClipboardCodeAsync()
    {
        var signIn = Model.Views.SignIn;
        // The clipboard is read only while the code card is showing and accepting input.
        if (signIn.Card != SignInCard.CheckEmail || !signIn.CodeEnabled)
            return;

        string? text = null;
        try
        {
            DataPackageView content = Clipboard.GetContent();
            if (content.Contains(StandardDataFormats.Text))
                text = await content.GetTextAsync();
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException)
        {
            return;
        }

        // A clipboard with no text still reaches the model as null. Only a failed read skips the
        // call.
        Model.OfferClipboard(text);
    }
}
