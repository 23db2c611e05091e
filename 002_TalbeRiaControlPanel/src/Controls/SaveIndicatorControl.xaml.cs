/*
 * Shows a save status with an icon and a label, driven by a SaveIndicatorModel that is set through
 * the Model dependency property. Setting Model moves the Changed subscription from the old model
 * to the new one, and each Changed event re-runs Render on the UI thread. Render reads the model's
 * State and Text, then either hides the root by opacity or shows the icon, label and brush for
 * that state. While the state is Saved, a 250 ms timer passes the current UTC time to the model's
 * Tick.
 */
using System;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Controls;

public sealed partial class SaveIndicatorControl : UserControl
{
    public static readonly DependencyProperty ModelProperty =
        DependencyProperty.Register(
            nameof(Model), typeof(SaveIndicatorModel), typeof(SaveIndicatorControl),
            new PropertyMetadata(null, OnModelChanged));

    readonly ScalarTransition fadeTransition = new()
    {
        Duration = TimeSpan.FromMilliseconds(300)
    };

    readonly DispatcherTimer fade;

    public SaveIndicatorControl()
    {
        InitializeComponent();

        Root.OpacityTransition = fadeTransition;

        fade = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        // The timer only hands the current UTC time to the model; leaving Saved is the model's
        // call and comes back through Changed.
        fade.Tick += delegate { Model?.Tick(DateTimeOffset.UtcNow); };

        // Stops Tick calls once the control leaves the tree; the timer starts again only when
        // Render next sees Saved.
        Unloaded += delegate { fade.Stop(); };
    }

    public SaveIndicatorModel Model
    {
        get => (SaveIndicatorModel)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }

    static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (SaveIndicatorControl)d;

        // Unhooking the old model keeps a replaced model from still re-rendering this control.
        if (e.OldValue is SaveIndicatorModel old) old.Changed -= self.OnModelStateChanged;
        if (e.NewValue is SaveIndicatorModel next) next.Changed += self.OnModelStateChanged;

        self.Render();
    }

    void OnModelStateChanged(object? sender, EventArgs e)
    {
        // Changed may be raised off the UI thread, and Render touches UI elements, so the call is
        // queued to this control's dispatcher.
        if (DispatcherQueue.HasThreadAccess) Render();
        else DispatcherQueue.TryEnqueue(Render);
    }

    void Render()
    {
        var model = Model;
        var state = model?.State ?? SaveIndicator.Idle;

        // Recomputed on each render, so with motion turned off opacity changes snap instead of
        // fading over 300 ms.
        Root.OpacityTransition = Motion.Enabled ? fadeTransition : null;

        if (state == SaveIndicator.Idle || model is null)
        {
            // Hidden by opacity rather than Visibility, so leaving Saved fades out and keeps its
            // layout space.
            Root.Opacity = 0;
            fade.Stop();
            return;
        }

        Label.Text = model.Text;

        // States other than Saved and Error get an empty glyph, which collapses the icon so only
        // the muted label shows.
        var (glyph, brushKey) = state switch
        {
            SaveIndicator.Saved => ("\uE73E", "AgAccentInkBrush"),
            SaveIndicator.Error => ("\uEA39", "AgDangerInkBrush"),
            _ => (string.Empty, "AgMutedBrush"),
        };

        Icon.Glyph = glyph;
        Icon.Visibility = glyph.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        Icon.Foreground = Brushes.Get(brushKey);
        Label.Foreground = Brushes.Get(brushKey);

        Root.Opacity = 1;

        // The timer runs only while Saved.
        if (state == SaveIndicator.Saved) fade.Start();
        else fade.Stop();
    }
}
