/*
 * Base for panel pages: the first navigation carrying a PanelModel stores it, lets the subclass
 * subscribe through Attach, and hooks Published so each new view set is rendered. Every visit
 * renders the current views, and leaving calls OnLeft.
 */
using System;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// パネルページの共通基底。モデルの受け取り、ビューの描画、
/// 別パネルからの引き継ぎの再開を扱う。
/// </summary>
public class PanelPageBase : Page
{
    /// <summary>
    /// パネルのモデル。最初のナビゲーションで受け取るまでは null。
    /// </summary>
    protected PanelModel? Model { get; private set; }

    /// <summary>
    /// Caching keeps this instance and its Model across navigations, so the setup in OnNavigatedTo
    /// runs once.
    /// </summary>
    protected PanelPageBase() => NavigationCacheMode = NavigationCacheMode.Required;

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnNavigatedTo(e);
        // Model is set only while null, so later parameters are ignored and the Published handler
        // is added once.
        if (Model is null && e.Parameter is PanelModel model)
        {
            Model = model;
            Attach(model);
            model.Published += (_, views) => Render(views);
        }
        if (Model is { } current)
        {
            Render(current.Views);
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        OnLeft();
    }

    /// <summary>
    /// ページを去ったときに呼ばれる。
    /// </summary>
    protected virtual void OnLeft()
    {
    }

    /// <summary>一度だけ呼ばれる。サブスクリプションに使う。</summary>
    protected virtual void Attach(PanelModel model)
    {
    }

    /// <summary>ビューが公開されるたび、およびページ表示時に呼ばれる。</summary>
    protected virtual void Render(PanelViews views)
    {
    }

    /// <summary>
    /// 別パネルからの引き継ぎが保留されているなら、ディスパッチ後に受け取って開始する。
    /// ダイアログ表示中やフレームが無効な間は開始しない。
    /// </summary>
    protected void ResumeHandOff(PanelPage page, Action<LaunchIntent> start)
    {
        // Peeking first avoids queuing dispatcher work when nothing is pending.
        if (Model is not { } model || model.PendingHandOff(page) == LaunchIntent.None)
        {
            return;
        }
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            // A null XamlRoot means the page left the visual tree before the queued work ran.
            if (XamlRoot is null)
            {
                return;
            }
            // TakeHandOff runs before the frame and dialog checks, so it is called even when start
            // is then skipped.
            var intent = model.TakeHandOff(page);
            if (intent is not LaunchIntent.None && Frame is { IsEnabled: true } && !DialogGate.IsOpen)
            {
                start(intent);
            }
        });
    }

    protected static void Run(Task task) => MainWindow.Run(task);
}
