using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// The cool-off rule's three numbers, set in one sentence: after this many closes, inside this many
/// minutes, block this long.
/// </summary>
internal sealed class CoolOffSentence : UserControl
{
    private readonly NumberBox count;
    private readonly NumberBox window;
    private readonly NumberBox block;
    private bool painting;

    public CoolOffSentence(string id)
    {
        // Closes run 2–10, the window 1–30 minutes and the block 1–120 minutes.
        // InvalidInputOverwritten puts back the last valid value over bad input.
        count = Box(id + "-count", "Closes before a block", 2, 10);
        window = Box(id + "-window", "Minutes the closes must fall within", 1, 30);
        block = Box(id + "-block", "Minutes the block lasts", 1, 120);

        WrapPanel flow = new WrapPanel { ColumnSpacing = 8, RowSpacing = 8 };
        foreach (UIElement part in new UIElement[]
        {
            Word("After"), count, Word("closes within"), window, Word("minutes, block that site or app for"), block, Word("minutes."),
        })
        {
            flow.Children.Add(part);
        }

        Content = flow;
        count.ValueChanged += (_, args) => Raise(CoolOffNumber.Count, args.NewValue);
        window.ValueChanged += (_, args) => Raise(CoolOffNumber.Window, args.NewValue);
        block.ValueChanged += (_, args) => Raise(CoolOffNumber.Block, args.NewValue);
    }

    public event EventHandler<(CoolOffNumber Which, int Value)>? Changed;

    /// <summary>Float the values in without Changed firing: painting a rule in is not the user editing it.</summary>
    public void Show(int closes, int minutes, int blockMinutes)
    {
        // Raise drops events while this flag is set. The finally clears it even if a set throws,
        // so later user edits are not silenced.
        painting = true;
        try
        {
            Put(count, closes);
            Put(window, minutes);
            Put(block, blockMinutes);
        }
        finally
        {
            painting = false;
        }
    }

    /// <summary>
    /// Only when it changed, so assigning the same value does not fire ValueChanged again.
    /// </summary>
    private static void Put(NumberBox box, double value)
    {
        if (box.Value != value)
        {
            box.Value = value;
        }
    }

    private void Raise(CoolOffNumber which, double value)
    {
        // NumberBox reports an empty box as NaN, which is no number to pass on.
        if (painting || double.IsNaN(value))
        {
            return;
        }

        // The value is rounded to the nearest integer, with halves going up: 2.5 gives 3 and 7.49
        // gives 7.
        Changed?.Invoke(this, (which, (int)Math.Round(value, MidpointRounding.AwayFromZero)));
    }

    private static NumberBox Box(string id, string name, double minimum, double maximum)
    {
        NumberBox box = new NumberBox
        {
            Minimum = minimum,
            Maximum = maximum,
            SmallChange = 1,
            LargeChange = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            ValidationMode = NumberBoxValidationMode.InvalidInputOverwritten,
            VerticalAlignment = VerticalAlignment.Center,
        };

        NumberBoxes.SetDigits(box, NumberBoxes.DigitsOf(maximum));
        AutomationProperties.SetAutomationId(box, id);
        AutomationProperties.SetName(box, name);
        return box;
    }

    private static Grid Word(string text)
    {
        // The Grid gives the word the boxes' height, so the word centres against them.
        return new Grid
        {
            MinHeight = 32,
            Children =
            {
                new TextBlock
                {
                    Text = text,
                    Style = AgResources.Style("AgBody"),
                    Foreground = Brushes.Get("AgTextStrongBrush"),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.NoWrap,
                },
            },
        };
    }
}
