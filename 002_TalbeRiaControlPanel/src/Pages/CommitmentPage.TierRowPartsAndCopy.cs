using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class CommitmentPage : PanelPageBase
{
	/// <summary>
	/// The parts of one tier row that change after it is built: the row
	/// itself, its numeral, name, tags, description, wait text, action and badge.
	/// </summary>
	private sealed record TierRowParts(
		Border Row,
		Border Numeral,
		TextBlock NumeralText,
		TextBlock Name,
		Tag YourTier,
		Tag Queued,
		TextBlock What,
		TextBlock Takes,
		Button Action,
		ContentPresenter Badge);

	// The page's fixed copy and icons, as the layout binds them.
	private void BindCopy()
	{
		// Only the tiers and lockdown cards are given a glyph here; the Ulysses and password cards
		// get text alone.
		TiersCard.Glyph = PageIcons.CommitmentTiers;
		TiersCard.Title = CustomerCopy.CmTiersTitle;
		TiersCard.Description = CustomerCopy.CmTiersDesc;

		UlyssesCard.Title = CustomerCopy.CmUlyssesTitle;
		UlyssesCard.Description = CustomerCopy.CmUlyssesDesc;

		// The password card takes just a title from this method, with no description set.
		PasswordCard.Title = CustomerCopy.CmPasswordTitle;

		LockdownCard.Glyph = PageIcons.CommitmentLockdown;
		LockdownCard.Title = CustomerCopy.CmLockdownTitle;
		LockdownCard.Description = CustomerCopy.CmLockdownDesc;

		// The lockout bar, its lead line and the support link are filled together as the route to
		// support when locked out.
		PasswordLockout.Title = CustomerCopy.UnlockLockoutTitle;
		NoCodeLead.Text = CustomerCopy.CmNoCodeLead;
		SupportLink.Content = CustomerCopy.CmSupportLink;

		NameBox.Header = CustomerCopy.CmDisplayNameLabel;
		NameSave.Content = CustomerCopy.CmDisplayNameSave;

		PartnerRowLabel.Text = CustomerCopy.CmPartnerRowLabel;
		PartnerHintEnter.Content = CustomerCopy.CmPartnerHintEnter;
		PartnerRefusedRetry.Content = CustomerCopy.CmPartnerRefusedRetry;

		SealNowTitle.Text = CustomerCopy.CmSealNowTitle;
		LockedHelp.Text = CustomerCopy.CmLockedHelp;
		LockedTitle.Text = CustomerCopy.CmLockedTitle;
		BothNote.Text = CustomerCopy.CmBothNote;
	}
}
