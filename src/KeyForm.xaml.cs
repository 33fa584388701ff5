/*
 * Dialog that accepts a license key, checks it with ValidateService, and on success stores it in
 * the caller's Pref instance and saves it through UtilService. Because the Pref object is passed
 * in, the stored key is visible to whoever opened the form. Empty or invalid input keeps the
 * dialog open, and cancel closes it without touching the preferences.
 */
using System;
using System.Windows;
using KeyGen.Objects;
using KeyGen.Services;
using Dorvenex.Utils;

namespace KeyGen
{
    /// <summary>
    /// Interaction logic for KeyForm.xaml
    /// </summary>
    public partial class KeyForm
    {
        /// <summary>
        /// Page opened through the shell when the user asks to buy a key.
        /// </summary>
        private const string PurchaseUrl = "http://www.dorvenex.example/BuyKeyGenLite.aspx";
        private readonly Pref _preferences;

        public KeyForm(Pref preferences)
        {
            InitializeComponent();
            _preferences = preferences;
        }

        private void CancelKey_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The empty check uses the untrimmed text, so input of only spaces passes here and
            // reaches validation as an empty string after Trim.
            if (LicenseKey.Text.Length == 0)
            {
                MsgBox("You must enter a license key.", MessageBoxImage.Hand);
                return;
            }
            else
            {
                string key = LicenseKey.Text.Trim();
                var vs = new ValidateService();
                bool isOk = vs.ValidateKey("PRODUCT_VALIDATION_KEY", key);
                if (!isOk)
                {
                    MsgBox("You have entered an invalid license key. Please make sure it matches the one you were provided.  \r\n\r\nIf you continue to have problems, please contact support@dorvenex.example.", MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // Reached only when validation succeeds; the trimmed key is stored and saved
                    // before the confirmation is shown.
                    _preferences.Key = key;
                    var util = new UtilService();
                    util.SavePreferences(_preferences);
                    MsgBox("Thank you for licensing this application! All features are now unlocked.", MessageBoxImage.Information);
                }
            }
            // Only the success path gets here, since both failure branches return and leave the
            // dialog open.
            Close();
        }

        private void MsgBox(string msg, MessageBoxImage icon)
        {
            MessageBox.Show(msg, "License Key", MessageBoxButton.OK, icon);
        }

        private void GetKey_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(PurchaseUrl);
        }
    }
}
