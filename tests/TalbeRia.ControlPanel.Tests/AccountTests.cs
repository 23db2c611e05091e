/*
 * Tests for the Account page of the panel model, run against a FakeServiceClient demo whose
 * Account and Status records are changed before the model opens. Each test opens a PanelModel over
 * the fake and calls one sign-in, pairing, rename, device, sign-out or add-device action. It then
 * checks both the page's view (model.Views.SignIn) and what the fake recorded or now holds, so a
 * view that changes without the matching service call still fails.
 */
namespace TalbeRia.ControlPanel.Tests;

public class AccountTests
{
    /// <summary>A tier-0 PC that has lost its place and has nobody signed in.</summary>
    static FakeServiceClient SignedOut()
    {
        // With no account, tier 0 and a LicenseGap health, the panel has nobody signed in; the
        // first test checks that the page starts on the SignIn card.
        var fake = FakeServiceClient.Demo();
        fake.Account = null;
        fake.Status = fake.Status with { Tier = 0, Health = Health.LicenseGap };
        return fake;
    }

    [Fact]
    public async Task Signing_in_by_email_code_shows_the_words_then_the_account()
    {
        var fake = SignedOut();
        // The model's clock is a closure over this local, so adding to now later moves the model's
        // time forward with no real wait.
        var now = Panel.Now;
        var model = new PanelModel(fake, new ScriptedUnlock(), () => now, () => []);
        await model.RefreshAsync(default);
        model.Select(PanelPage.Account);
        await model.RefreshAsync(default);
        Assert.Equal(SignInCard.SignIn, model.Views.SignIn.Card);

        // The email has spaces around it and the send still reaches the CheckEmail card, which
        // shows the words the fake returns.
        model.SetSignInEmail(" me@example.com ");
        await model.SendSignInAsync(default);
        Assert.Equal(SignInCard.CheckEmail, model.Views.SignIn.Card);
        Assert.Equal("Maple River", model.Views.SignIn.Words);

        await model.SetSignInCodeAsync("482-913", default);

        // Right after the code is accepted the card reads SignedIn; only after the fake clock
        // moves three seconds and a refresh runs does it read Account.
        Assert.Equal(SignInCard.SignedIn, model.Views.SignIn.Card);
        now += TimeSpan.FromSeconds(3);
        await model.RefreshAsync(default);
        Assert.Equal(SignInCard.Account, model.Views.SignIn.Card);
        Assert.Equal(2, model.Views.SignIn.Account.Devices.Count);
        Assert.True(model.Views.SignIn.Licensed);
    }

    [Fact]
    public async Task A_wrong_code_counts_down_the_tries_and_is_not_sent_twice()
    {
        var fake = SignedOut();
        var model = await Panel.OpenAsync(fake);
        model.SetSignInEmail("me@example.com");
        await model.SendSignInAsync(default);

        // The second code differs from the first only by a space, and the single SignInCode intent
        // asserted below shows it is not sent again; the error text is built with a count of 4.
        await model.SetSignInCodeAsync("111111", default);
        await model.SetSignInCodeAsync("111 111", default);

        Assert.Equal(SignInCard.CheckEmail, model.Views.SignIn.Card);
        Assert.Equal(CustomerCopy.CheckEmailErrCodeWrong(4), model.Views.SignIn.CodeError);
        Assert.Single(fake.Intents, intent => intent is Intent.SignInCode);
        Assert.Null(fake.Account);
    }

    /// <summary>
    /// A lower-case code with a dash joins the account; a full-length code is sent and refused with
    /// pairing_invalid; a seven-character code sends no SignInPair exchange at all. A null error
    /// marks the unsent case, and an empty one marks a sent code whose error is not checked.
    /// </summary>
    [Theory]
    [InlineData("k7qf-3mxp", true, "")]
    [InlineData("K7QF3MXQ", false, "pairing_invalid")]
    [InlineData("K7QF3MX", false, null)]
    public async Task Signing_in_by_pairing_code_joins_the_owners_account(string typed, bool joined, string? error)
    {
        var fake = SignedOut();
        var model = await Panel.OpenAsync(fake);
        model.SetPairingDraft(typed);

        await model.SignInWithPairingAsync(default);

        Assert.Equal(joined, fake.Account is not null);
        Assert.Equal(joined, model.Views.SignIn.Account.Devices.Count == 2);
        Assert.Equal(error is not null, fake.Exchanges.Any(body => body is ProtocolBody.SignInPair));
        if (error is { Length: > 0 }) Assert.Equal(error, model.SignIn.Error);
        if (error is { Length: > 0 }) Assert.NotEqual("", model.Views.SignIn.Error);
    }

    /// <summary>
    /// Sets Removable on every device except this computer, sets the tier, then opens the Account
    /// page and reloads it so the view matches the fake.
    /// </summary>
    static async Task<(FakeServiceClient, PanelModel)> WithAccountAsync(bool removable = true, int tier = 0)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = tier };
        fake.Account = fake.Account! with
        {
            Devices = [.. fake.Account.Devices.Select(device => device.ThisDevice ? device : device with { Removable = removable })],
        };
        var model = await Panel.OpenAsync(fake);
        model.Select(PanelPage.Account);
        await model.ReloadAccountAsync(default);
        return (fake, model);
    }

    [Fact]
    public async Task This_computer_is_renamed_from_its_card()
    {
        var (fake, model) = await WithAccountAsync();

        model.StartRename();
        Assert.Equal("Study PC", model.Views.SignIn.Account.RenameText);
        model.SetRenameText("Desk PC");
        await model.SaveRenameAsync(default);

        Assert.False(model.Views.SignIn.Account.Renaming);
        Assert.Equal("Desk PC", model.Views.SignIn.Account.Devices.Single(device => device.ThisDevice).Name);
        Assert.Equal("Desk PC", fake.Account!.Devices.Single(device => device.ThisDevice).Name);
    }

    /// <summary>
    /// Removing a removable other device leaves one of the two devices and sends RemoveDevice. A
    /// non-removable other device, or dev-this (whose Removable flag the helper never sets), leaves
    /// both devices and sends nothing.
    /// </summary>
    [Theory]
    [InlineData("dev-mac", true, 1)]
    [InlineData("dev-mac", false, 2)]
    [InlineData("dev-this", true, 2)]
    public async Task Only_a_removable_other_device_is_removed(string id, bool removable, int left)
    {
        var (fake, model) = await WithAccountAsync(removable);

        await model.RemoveDeviceAsync(id, default);

        Assert.Equal(left, model.Views.SignIn.Account.Devices.Count);
        Assert.Equal(left == 1, fake.Intents.Any(intent => intent is Intent.RemoveDevice));
    }

    /// <summary>
    /// At tier 0 signing out is enabled and clears the account back to the SignIn card; at tier 1
    /// it is disabled and the call keeps the account and the Account card.
    /// </summary>
    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    public async Task Signing_out_is_offered_only_while_this_pc_is_unprotected(int tier, bool signedOut)
    {
        var (fake, model) = await WithAccountAsync(tier: tier);
        Assert.Equal(signedOut, model.Views.SignIn.Account.SignOutEnabled);

        await model.SignOutAsync(default);

        Assert.Equal(signedOut, fake.Account is null);
        Assert.Equal(signedOut ? SignInCard.SignIn : SignInCard.Account, model.Views.SignIn.Card);
    }

    [Fact]
    public async Task Add_a_device_shows_a_pairing_code_until_it_is_closed()
    {
        var (fake, model) = await WithAccountAsync();

        // Opening the dialog makes the fake mint exactly one pairing code and disables the Add a
        // device button while the dialog view is set.
        await model.OpenAddDeviceAsync(default);

        Assert.NotNull(model.Views.SignIn.AddDevice);
        Assert.False(model.Views.SignIn.Account.AddDeviceEnabled);
        Assert.Equal(1, fake.PairingCodesMade);
        model.CloseAddDevice();
        Assert.Null(model.Views.SignIn.AddDevice);
    }
}
