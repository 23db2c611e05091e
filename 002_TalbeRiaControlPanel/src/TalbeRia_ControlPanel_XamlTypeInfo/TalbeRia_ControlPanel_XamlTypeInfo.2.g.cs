namespace TalbeRia.ControlPanel.TalbeRia_ControlPanel_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::System.String xamlTypeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];
            switch (typeIndex)
            {
            case 0:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
        ((XamlUserType)xamlType).Activator = Activate_0_XamlControlsResources;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_0_XamlControlsResources;
        ((XamlUserType)xamlType).DictionaryAdd = MapAdd_0_XamlControlsResources;
        ((XamlUserType)xamlType).AddMemberName("UseCompactResources");
                break;

            case 1:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 2:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 3:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 4:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).Activator = Activate_4_BoolVisibilityConverter;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_4_BoolVisibilityConverter;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 5:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 6:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_6_BrandLockup;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_6_BrandLockup;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 7:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 8:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_8_SettingRow;
        ((XamlUserType)xamlType).AddMemberName("Label");
        ((XamlUserType)xamlType).AddMemberName("Help");
        ((XamlUserType)xamlType).AddMemberName("Badge");
        ((XamlUserType)xamlType).AddMemberName("ControlId");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 9:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 10:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 11:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_11_RowText;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_11_RowText;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 12:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Controls.SettingRow"));
        ((XamlUserType)xamlType).Activator = Activate_12_ButtonRow;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_12_ButtonRow;
        ((XamlUserType)xamlType).AddMemberName("ButtonText");
        ((XamlUserType)xamlType).AddMemberName("Kind");
        ((XamlUserType)xamlType).AddMemberName("Command");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 13:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_13_AgButtonKind;
        ((XamlUserType)xamlType).AddEnumValue("Secondary", global::TalbeRia.ControlPanel.Controls.AgButtonKind.Secondary);
        ((XamlUserType)xamlType).AddEnumValue("Primary", global::TalbeRia.ControlPanel.Controls.AgButtonKind.Primary);
        ((XamlUserType)xamlType).AddEnumValue("Gold", global::TalbeRia.ControlPanel.Controls.AgButtonKind.Gold);
        ((XamlUserType)xamlType).AddEnumValue("Quiet", global::TalbeRia.ControlPanel.Controls.AgButtonKind.Quiet);
        ((XamlUserType)xamlType).AddEnumValue("Danger", global::TalbeRia.ControlPanel.Controls.AgButtonKind.Danger);
        ((XamlUserType)xamlType).AddEnumValue("DangerQuiet", global::TalbeRia.ControlPanel.Controls.AgButtonKind.DangerQuiet);
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 14:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.ValueType"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_14_Enum;
                break;

            case 15:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_15_ValueType;
                break;

            case 16:
                xamlType = new XamlUserType(this, xamlTypeName, userType, null);
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_16_ICommand;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 17:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_17_Card;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_17_Card;
        ((XamlUserType)xamlType).SetContentPropertyName("TalbeRia.ControlPanel.Controls.Card.Rows");
        ((XamlUserType)xamlType).AddMemberName("Rows");
        ((XamlUserType)xamlType).AddMemberName("Shield");
        ((XamlUserType)xamlType).AddMemberName("DescriptionId");
        ((XamlUserType)xamlType).AddMemberName("IconOn");
        ((XamlUserType)xamlType).AddMemberName("Title");
        ((XamlUserType)xamlType).AddMemberName("Description");
        ((XamlUserType)xamlType).AddMemberName("Action");
        ((XamlUserType)xamlType).AddMemberName("Glyph");
        ((XamlUserType)xamlType).AddMemberName("Tags");
        ((XamlUserType)xamlType).AddMemberName("Brand");
        ((XamlUserType)xamlType).AddMemberName("Accent");
        ((XamlUserType)xamlType).AddMemberName("IconSize");
        ((XamlUserType)xamlType).AddMemberName("IconMuted");
        ((XamlUserType)xamlType).AddMemberName("Gold");
        ((XamlUserType)xamlType).AddMemberName("IconGold");
        ((XamlUserType)xamlType).AddMemberName("TitleTip");
        ((XamlUserType)xamlType).AddMemberName("CardId");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 18:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 19:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 20:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_20_SaveIndicatorControl;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_20_SaveIndicatorControl;
        ((XamlUserType)xamlType).AddMemberName("Model");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 21:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_21_SaveIndicatorModel;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 22:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Controls.SettingRow"));
        ((XamlUserType)xamlType).Activator = Activate_22_SliderRow;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_22_SliderRow;
        ((XamlUserType)xamlType).AddMemberName("Value");
        ((XamlUserType)xamlType).AddMemberName("Minimum");
        ((XamlUserType)xamlType).AddMemberName("Maximum");
        ((XamlUserType)xamlType).AddMemberName("Step");
        ((XamlUserType)xamlType).AddMemberName("TickEvery");
        ((XamlUserType)xamlType).AddMemberName("DefaultValue");
        ((XamlUserType)xamlType).AddMemberName("ValueText");
        ((XamlUserType)xamlType).AddMemberName("ThumbText");
        ((XamlUserType)xamlType).AddMemberName("LeftLabel");
        ((XamlUserType)xamlType).AddMemberName("RightLabel");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 23:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.MulticastDelegate"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_23_Func;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 24:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Delegate"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_24_MulticastDelegate;
                break;

            case 25:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_25_Delegate;
                break;

            case 26:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
        ((XamlUserType)xamlType).Activator = Activate_26_ProgressBar;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_26_ProgressBar;
        ((XamlUserType)xamlType).AddMemberName("IsIndeterminate");
        ((XamlUserType)xamlType).AddMemberName("ShowError");
        ((XamlUserType)xamlType).AddMemberName("ShowPaused");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                break;

            case 27:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 28:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_28_ProgressBarTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 29:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 30:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_30_StateBar;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_30_StateBar;
        ((XamlUserType)xamlType).AddMemberName("View");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 31:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_31_StateBarView;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 32:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Controls.SettingRow"));
        ((XamlUserType)xamlType).Activator = Activate_32_ValueRow;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_32_ValueRow;
        ((XamlUserType)xamlType).AddMemberName("Value");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 33:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_33_DisconnectedNotice;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_33_DisconnectedNotice;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 34:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
        ((XamlUserType)xamlType).Activator = Activate_34_NavigationView;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_34_NavigationView;
        ((XamlUserType)xamlType).AddMemberName("PaneDisplayMode");
        ((XamlUserType)xamlType).AddMemberName("IsPaneOpen");
        ((XamlUserType)xamlType).AddMemberName("OpenPaneLength");
        ((XamlUserType)xamlType).AddMemberName("IsPaneToggleButtonVisible");
        ((XamlUserType)xamlType).AddMemberName("IsBackButtonVisible");
        ((XamlUserType)xamlType).AddMemberName("IsSettingsVisible");
        ((XamlUserType)xamlType).AddMemberName("IsTitleBarAutoPaddingEnabled");
        ((XamlUserType)xamlType).AddMemberName("AlwaysShowHeader");
        ((XamlUserType)xamlType).AddMemberName("SelectionFollowsFocus");
        ((XamlUserType)xamlType).AddMemberName("PaneHeader");
        ((XamlUserType)xamlType).AddMemberName("MenuItems");
        ((XamlUserType)xamlType).AddMemberName("PaneFooter");
        ((XamlUserType)xamlType).AddMemberName("AutoSuggestBox");
        ((XamlUserType)xamlType).AddMemberName("CompactModeThresholdWidth");
        ((XamlUserType)xamlType).AddMemberName("CompactPaneLength");
        ((XamlUserType)xamlType).AddMemberName("ContentOverlay");
        ((XamlUserType)xamlType).AddMemberName("DisplayMode");
        ((XamlUserType)xamlType).AddMemberName("ExpandedModeThresholdWidth");
        ((XamlUserType)xamlType).AddMemberName("FooterMenuItems");
        ((XamlUserType)xamlType).AddMemberName("FooterMenuItemsSource");
        ((XamlUserType)xamlType).AddMemberName("Header");
        ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
        ((XamlUserType)xamlType).AddMemberName("IsBackEnabled");
        ((XamlUserType)xamlType).AddMemberName("IsPaneVisible");
        ((XamlUserType)xamlType).AddMemberName("MenuItemContainerStyle");
        ((XamlUserType)xamlType).AddMemberName("MenuItemContainerStyleSelector");
        ((XamlUserType)xamlType).AddMemberName("MenuItemTemplate");
        ((XamlUserType)xamlType).AddMemberName("MenuItemTemplateSelector");
        ((XamlUserType)xamlType).AddMemberName("MenuItemsSource");
        ((XamlUserType)xamlType).AddMemberName("OverflowLabelMode");
        ((XamlUserType)xamlType).AddMemberName("PaneCustomContent");
        ((XamlUserType)xamlType).AddMemberName("PaneTitle");
        ((XamlUserType)xamlType).AddMemberName("PaneToggleButtonStyle");
        ((XamlUserType)xamlType).AddMemberName("SelectedItem");
        ((XamlUserType)xamlType).AddMemberName("SettingsItem");
        ((XamlUserType)xamlType).AddMemberName("ShoulderNavigationEnabled");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                break;

            case 35:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 36:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_36_NavigationViewPaneDisplayMode;
        ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
        ((XamlUserType)xamlType).AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
        ((XamlUserType)xamlType).AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
        ((XamlUserType)xamlType).AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
        ((XamlUserType)xamlType).AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                break;

            case 37:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_37_NavigationViewBackButtonVisible;
        ((XamlUserType)xamlType).AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
        ((XamlUserType)xamlType).AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
        ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                break;

            case 38:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_38_NavigationViewSelectionFollowsFocus;
        ((XamlUserType)xamlType).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
        ((XamlUserType)xamlType).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                break;

            case 39:
                xamlType = new XamlUserType(this, xamlTypeName, userType, null);
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_39_IList;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
        ((XamlUserType)xamlType).CollectionAdd = VectorAdd_39_IList;
                break;

            case 40:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 41:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_41_NavigationViewDisplayMode;
        ((XamlUserType)xamlType).AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
        ((XamlUserType)xamlType).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
        ((XamlUserType)xamlType).AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                break;

            case 42:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 43:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 44:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 45:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 46:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_46_NavigationViewOverflowLabelMode;
        ((XamlUserType)xamlType).AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
        ((XamlUserType)xamlType).AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                break;

            case 47:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_47_NavigationViewShoulderNavigationEnabled;
        ((XamlUserType)xamlType).AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
        ((XamlUserType)xamlType).AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
        ((XamlUserType)xamlType).AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                break;

            case 48:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_48_NavigationViewTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 49:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_49_SetupWizard;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_49_SetupWizard;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 50:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_50_ReportView;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_50_ReportView;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 51:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
        ((XamlUserType)xamlType).Activator = Activate_51_InfoBar;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_51_InfoBar;
        ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
        ((XamlUserType)xamlType).AddMemberName("Content");
        ((XamlUserType)xamlType).AddMemberName("IsOpen");
        ((XamlUserType)xamlType).AddMemberName("IsClosable");
        ((XamlUserType)xamlType).AddMemberName("Severity");
        ((XamlUserType)xamlType).AddMemberName("Title");
        ((XamlUserType)xamlType).AddMemberName("Message");
        ((XamlUserType)xamlType).AddMemberName("ActionButton");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonCommand");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonCommandParameter");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonStyle");
        ((XamlUserType)xamlType).AddMemberName("ContentTemplate");
        ((XamlUserType)xamlType).AddMemberName("IconSource");
        ((XamlUserType)xamlType).AddMemberName("IsIconVisible");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                break;

            case 52:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 53:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_53_InfoBarSeverity;
        ((XamlUserType)xamlType).AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
        ((XamlUserType)xamlType).AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
        ((XamlUserType)xamlType).AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
        ((XamlUserType)xamlType).AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                break;

            case 54:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 55:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 56:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_56_InfoBarTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 57:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackPanel"));
        ((XamlUserType)xamlType).Activator = Activate_57_FieldError;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_57_FieldError;
        ((XamlUserType)xamlType).AddMemberName("Message");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 58:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 59:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 60:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.ValueType"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_60_Thickness;
        ((XamlUserType)xamlType).AddMemberName("Left");
        ((XamlUserType)xamlType).AddMemberName("Top");
        ((XamlUserType)xamlType).AddMemberName("Right");
        ((XamlUserType)xamlType).AddMemberName("Bottom");
                break;

            case 61:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.ValueType"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_61_CornerRadius;
        ((XamlUserType)xamlType).AddMemberName("TopLeft");
        ((XamlUserType)xamlType).AddMemberName("TopRight");
        ((XamlUserType)xamlType).AddMemberName("BottomRight");
        ((XamlUserType)xamlType).AddMemberName("BottomLeft");
                break;

            case 62:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
        ((XamlUserType)xamlType).Activator = Activate_62_NavigationViewItem;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_62_NavigationViewItem;
        ((XamlUserType)xamlType).AddMemberName("Icon");
        ((XamlUserType)xamlType).AddMemberName("CompactPaneLength");
        ((XamlUserType)xamlType).AddMemberName("HasUnrealizedChildren");
        ((XamlUserType)xamlType).AddMemberName("InfoBadge");
        ((XamlUserType)xamlType).AddMemberName("IsChildSelected");
        ((XamlUserType)xamlType).AddMemberName("IsExpanded");
        ((XamlUserType)xamlType).AddMemberName("MenuItems");
        ((XamlUserType)xamlType).AddMemberName("MenuItemsSource");
        ((XamlUserType)xamlType).AddMemberName("SelectsOnInvoked");
                break;

            case 63:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_63_NavigationViewItemBase;
        ((XamlUserType)xamlType).AddMemberName("IsSelected");
                break;

            case 64:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 65:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_65_InfoBadge;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 66:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_66_MainWindow;
        ((XamlUserType)xamlType).AddMemberName("ReportShowing");
        ((XamlUserType)xamlType).AddMemberName("Report");
        ((XamlUserType)xamlType).AddMemberName("Model");
        ((XamlUserType)xamlType).AddMemberName("CaptureMode");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 67:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 68:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_68_ReportModel;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 69:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_69_PanelModel;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 70:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_70_PanelPageBase;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 71:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 72:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_72_AccountPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_72_AccountPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 73:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
        ((XamlUserType)xamlType).Activator = Activate_73_TeachingTip;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_73_TeachingTip;
        ((XamlUserType)xamlType).AddMemberName("IsLightDismissEnabled");
        ((XamlUserType)xamlType).AddMemberName("PreferredPlacement");
        ((XamlUserType)xamlType).AddMemberName("ActionButtonCommand");
        ((XamlUserType)xamlType).AddMemberName("ActionButtonCommandParameter");
        ((XamlUserType)xamlType).AddMemberName("ActionButtonContent");
        ((XamlUserType)xamlType).AddMemberName("ActionButtonStyle");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonCommand");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonCommandParameter");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonContent");
        ((XamlUserType)xamlType).AddMemberName("CloseButtonStyle");
        ((XamlUserType)xamlType).AddMemberName("HeroContent");
        ((XamlUserType)xamlType).AddMemberName("HeroContentPlacement");
        ((XamlUserType)xamlType).AddMemberName("IconSource");
        ((XamlUserType)xamlType).AddMemberName("IsOpen");
        ((XamlUserType)xamlType).AddMemberName("PlacementMargin");
        ((XamlUserType)xamlType).AddMemberName("ShouldConstrainToRootBounds");
        ((XamlUserType)xamlType).AddMemberName("Subtitle");
        ((XamlUserType)xamlType).AddMemberName("TailVisibility");
        ((XamlUserType)xamlType).AddMemberName("Target");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
        ((XamlUserType)xamlType).AddMemberName("Title");
                break;

            case 74:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_74_TeachingTipPlacementMode;
        ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Auto);
        ((XamlUserType)xamlType).AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Top);
        ((XamlUserType)xamlType).AddEnumValue("Bottom", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Bottom);
        ((XamlUserType)xamlType).AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Left);
        ((XamlUserType)xamlType).AddEnumValue("Right", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Right);
        ((XamlUserType)xamlType).AddEnumValue("TopRight", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.TopRight);
        ((XamlUserType)xamlType).AddEnumValue("TopLeft", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.TopLeft);
        ((XamlUserType)xamlType).AddEnumValue("BottomRight", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.BottomRight);
        ((XamlUserType)xamlType).AddEnumValue("BottomLeft", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.BottomLeft);
        ((XamlUserType)xamlType).AddEnumValue("LeftTop", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.LeftTop);
        ((XamlUserType)xamlType).AddEnumValue("LeftBottom", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.LeftBottom);
        ((XamlUserType)xamlType).AddEnumValue("RightTop", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.RightTop);
        ((XamlUserType)xamlType).AddEnumValue("RightBottom", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.RightBottom);
        ((XamlUserType)xamlType).AddEnumValue("Center", global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode.Center);
                break;

            case 75:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_75_TeachingTipHeroContentPlacementMode;
        ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode.Auto);
        ((XamlUserType)xamlType).AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode.Top);
        ((XamlUserType)xamlType).AddEnumValue("Bottom", global::Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode.Bottom);
                break;

            case 76:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_76_TeachingTipTailVisibility;
        ((XamlUserType)xamlType).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility.Auto);
        ((XamlUserType)xamlType).AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility.Visible);
        ((XamlUserType)xamlType).AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility.Collapsed);
                break;

            case 77:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 78:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_78_TeachingTipTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 79:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_79_CommitmentPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_79_CommitmentPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 80:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 81:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 82:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
        ((XamlUserType)xamlType).Activator = Activate_82_ItemsRepeater;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_82_ItemsRepeater;
        ((XamlUserType)xamlType).SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
        ((XamlUserType)xamlType).AddMemberName("ItemTemplate");
        ((XamlUserType)xamlType).AddMemberName("Background");
        ((XamlUserType)xamlType).AddMemberName("HorizontalCacheLength");
        ((XamlUserType)xamlType).AddMemberName("ItemTransitionProvider");
        ((XamlUserType)xamlType).AddMemberName("ItemsSource");
        ((XamlUserType)xamlType).AddMemberName("ItemsSourceView");
        ((XamlUserType)xamlType).AddMemberName("Layout");
        ((XamlUserType)xamlType).AddMemberName("VerticalCacheLength");
                break;

            case 83:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 84:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_84_ItemCollectionTransitionProvider;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 85:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_85_ItemsSourceView;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 86:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_86_Layout;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 87:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_87_DashboardPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_87_DashboardPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 88:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
        ((XamlUserType)xamlType).Activator = Activate_88_ProgressRing;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_88_ProgressRing;
        ((XamlUserType)xamlType).AddMemberName("IsActive");
        ((XamlUserType)xamlType).AddMemberName("IsIndeterminate");
        ((XamlUserType)xamlType).AddMemberName("Maximum");
        ((XamlUserType)xamlType).AddMemberName("Minimum");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
        ((XamlUserType)xamlType).AddMemberName("Value");
                break;

            case 89:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_89_ProgressRingTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 90:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Controls.SettingRow"));
        ((XamlUserType)xamlType).Activator = Activate_90_SwitchRow;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_90_SwitchRow;
        ((XamlUserType)xamlType).AddMemberName("IsOn");
        ((XamlUserType)xamlType).AddMemberName("AccessibleName");
        ((XamlUserType)xamlType).AddMemberName("EdgeToEdge");
        ((XamlUserType)xamlType).AddMemberName("Control");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 91:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_91_PreferencesPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_91_PreferencesPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 92:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
        ((XamlUserType)xamlType).Activator = Activate_92_Expander;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_92_Expander;
        ((XamlUserType)xamlType).AddMemberName("Header");
        ((XamlUserType)xamlType).AddMemberName("ExpandDirection");
        ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
        ((XamlUserType)xamlType).AddMemberName("HeaderTemplateSelector");
        ((XamlUserType)xamlType).AddMemberName("IsExpanded");
        ((XamlUserType)xamlType).AddMemberName("TemplateSettings");
                break;

            case 93:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_93_ExpandDirection;
        ((XamlUserType)xamlType).AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
        ((XamlUserType)xamlType).AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                break;

            case 94:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_94_ExpanderTemplateSettings;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 95:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_95_SchedulesPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_95_SchedulesPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 96:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackPanel"));
        ((XamlUserType)xamlType).Activator = Activate_96_ExcludedAppsCard;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_96_ExcludedAppsCard;
        ((XamlUserType)xamlType).AddMemberName("AddButton");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 97:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
        ((XamlUserType)xamlType).Activator = Activate_97_NumberBox;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_97_NumberBox;
        ((XamlUserType)xamlType).AddMemberName("Minimum");
        ((XamlUserType)xamlType).AddMemberName("Maximum");
        ((XamlUserType)xamlType).AddMemberName("SmallChange");
        ((XamlUserType)xamlType).AddMemberName("LargeChange");
        ((XamlUserType)xamlType).AddMemberName("SpinButtonPlacementMode");
        ((XamlUserType)xamlType).AddMemberName("ValidationMode");
        ((XamlUserType)xamlType).AddMemberName("AcceptsExpression");
        ((XamlUserType)xamlType).AddMemberName("Description");
        ((XamlUserType)xamlType).AddMemberName("Header");
        ((XamlUserType)xamlType).AddMemberName("HeaderTemplate");
        ((XamlUserType)xamlType).AddMemberName("IsWrapEnabled");
        ((XamlUserType)xamlType).AddMemberName("NumberFormatter");
        ((XamlUserType)xamlType).AddMemberName("PlaceholderText");
        ((XamlUserType)xamlType).AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
        ((XamlUserType)xamlType).AddMemberName("SelectionFlyout");
        ((XamlUserType)xamlType).AddMemberName("SelectionHighlightColor");
        ((XamlUserType)xamlType).AddMemberName("Text");
        ((XamlUserType)xamlType).AddMemberName("TextReadingOrder");
        ((XamlUserType)xamlType).AddMemberName("Value");
                break;

            case 98:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_98_NumberBoxSpinButtonPlacementMode;
        ((XamlUserType)xamlType).AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
        ((XamlUserType)xamlType).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
        ((XamlUserType)xamlType).AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                break;

            case 99:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.Enum"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_99_NumberBoxValidationMode;
        ((XamlUserType)xamlType).AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
        ((XamlUserType)xamlType).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                break;

            case 100:
                xamlType = new XamlUserType(this, xamlTypeName, userType, null);
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_100_INumberFormatter2;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 101:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 102:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 103:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 104:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Object"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_104_NumberBoxes;
        ((XamlUserType)xamlType).AddMemberName("Digits");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 105:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 106:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_106_ShieldsPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_106_ShieldsPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 107:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).Activator = Activate_107_YouthSafetyFloor;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_107_YouthSafetyFloor;
        ((XamlUserType)xamlType).AddMemberName("FloorId");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 108:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("TalbeRia.ControlPanel.Pages.PanelPageBase"));
        ((XamlUserType)xamlType).Activator = Activate_108_YouthPage;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_108_YouthPage;
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 109:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_109_YouthProfileCard;
        ((XamlUserType)xamlType).AddMemberName("ProfileId");
                ((XamlUserType)xamlType).SetIsLocalType();
                break;

            case 110:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 111:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 112:
                xamlType = new XamlSystemBaseType(xamlTypeName, userType);
                break;

            case 113:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.ValueType"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_113_Color;
        ((XamlUserType)xamlType).AddMemberName("A");
        ((XamlUserType)xamlType).AddMemberName("R");
        ((XamlUserType)xamlType).AddMemberName("G");
        ((XamlUserType)xamlType).AddMemberName("B");
                break;

            case 114:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("System.ValueType"));
                ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_114_Byte;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
                break;

            case 115:
                xamlType = new XamlUserType(this, xamlTypeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
        ((XamlUserType)xamlType).Activator = Activate_115_TreeViewNode;
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_115_TreeViewNode;
        ((XamlUserType)xamlType).AddMemberName("Children");
        ((XamlUserType)xamlType).AddMemberName("Content");
        ((XamlUserType)xamlType).AddMemberName("Depth");
        ((XamlUserType)xamlType).AddMemberName("HasChildren");
        ((XamlUserType)xamlType).AddMemberName("HasUnrealizedChildren");
        ((XamlUserType)xamlType).AddMemberName("IsExpanded");
        ((XamlUserType)xamlType).AddMemberName("Parent");
        ((XamlUserType)xamlType).SetIsBindable();
                break;

            case 116:
                xamlType = new XamlUserType(this, xamlTypeName, userType, null);
        ((XamlUserType)xamlType).StaticInitializer = StaticInitializer_116_IList;
        ((XamlUserType)xamlType).SetIsReturnTypeStub();
        ((XamlUserType)xamlType).CollectionAdd = VectorAdd_116_IList;
                break;
            }
            return xamlType;
        }
    }
}
