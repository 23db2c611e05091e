using Microsoft.UI.Xaml;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// The Account page: the subscription line over the sign-in group. The group does the work (sign in
/// by email code or pairing code, add, rename and remove devices, sign out, reload, what to restore),
/// so this page only places it and paints <see cref="AccountPageView"/> around it.
/// </summary>
public sealed partial class AccountPage : PanelPageBase
{
    /// <summary>Made in code: its constructor takes whether it is the setup step.</summary>
    private readonly SignInPanel signIn = new();

    public AccountPage()
    {
        InitializeComponent();
        Body.Children.Add(signIn);
    }

    protected override void Attach(PanelModel model) => signIn.Attach(model);

    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);
        AccountPageView view = views.Account;
        DownState.Visibility = view.ShowDisconnected ? Visibility.Visible : Visibility.Collapsed;
        ServiceNotice.Message = view.ServiceNotice;
        ServiceNotice.IsOpen = view.ShowNotice;
        Summary.Text = view.Summary;
        Summary.Visibility = view.Summary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        signIn.IsEnabled = view.ControlsEnabled;
        signIn.Show(views.SignIn);
    }
}
