/*
 * Shows advanced settings grouped into two categories: picking a category reloads the right-hand
 * list from AdvancedSetting.GetSettings, and clicking a setting opens a SettingForm to edit it.
 * Each list row keeps its AdvancedSetting in Tag so the click handler can recover it. The digits
 * setting is locked unless no secret is activated and the Twilio configuration is enabled.
 */
using System;
using System.Windows.Forms;
using TwoFactor.Common;


namespace TwoFactor.Admin
{
    internal partial class AdvancedControl : AbstractControl
    {
        private const string Password = "PASSWORD_PLACEHOLDER";

        internal AdvancedControl()
        {
            InitializeComponent();

            RefreshTextTranslations();

            // No category is selected yet, so this call does nothing; the selection below raises
            // SelectedIndexChanged, which loads the list.
            RefreshSettings();

            // Needs the items added by RefreshTextTranslations, so that call must come first or
            // this index is out of range.
            listViewCategories.Items[0].Selected = true;
        }

        private void RefreshTextTranslations()
        {
            columnHeaderName.Text = Lang.Translate("V12", "advanced16");
            columnHeaderValue.Text = Lang.Translate("V12", "advanced13");

            listViewCategories.Items.Add(new ListViewItem(Lang.Translate("V12", "advanced101"), "product") { Tag = AdvancedSettingCategory.Product });
            listViewCategories.Items.Add(new ListViewItem(Lang.Translate("V12", "advanced102"), "security") { Tag = AdvancedSettingCategory.Security });
        }

        private void RefreshSettings()
        {
            if (listViewCategories.SelectedItems.Count > 0)
            {
                listViewSettings.BeginUpdate();
                listViewSettings.Items.Clear();

                // The Tag set when the categories were added supplies the category to load.
                foreach (AdvancedSetting setting in AdvancedSetting.GetSettings((AdvancedSettingCategory)listViewCategories.SelectedItems[0].Tag))
                {
                    ListViewItem item = new ListViewItem(setting.Title) { Tag = setting };
                    item.SubItems.Add(setting.Value);

                    listViewSettings.Items.Add(item);
                }

                listViewSettings.EndUpdate();
            }
        }

        private void ListViewSettings_MouseClick(object sender, MouseEventArgs e)
        {
            if (listViewSettings.SelectedItems.Count > 0)
            {
                AdvancedSetting setting = (AdvancedSetting)listViewSettings.SelectedItems[0].Tag;

                // Kept so that the edited value can be compared with it and an unchanged value is
                // not saved.
                string oldValue = setting.Value;

                // Matches the setting by its translated title, not by a key.
                if (Lang.Translate("twofactor", "digits").Equals(setting.Title))
                {
                    TwoFactorSettings settings = new TwoFactorSettings();
                    if ((new TwoFactorSecrets().GetActivated().Count > 0) || ((settings.GetTwilioConfiguration(Password)).IsEnabled == false))
                    {
                        MessageBox.Show(Common.Lang.Translate("V16", "UnableToEditDigitSetting"), Lang.Translate("twofactor", "title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                }

                using (SettingForm form = new SettingForm(setting))
                {
                    if (DialogResult.OK == form.ShowDialog())
                    {
                        // Saves only a changed value, but the list is reloaded after every OK so
                        // it shows the stored values.
                        if (form.Setting.Value != oldValue)
                        {
                            form.Setting.Save();
                        }

                        RefreshSettings();
                    }
                }
            }
        }

        private void ListViewCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshSettings();
        }
    }
}
