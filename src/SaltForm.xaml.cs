/*
 * Dialog for choosing the encryption salt kept in Pref. On open it shows the stored salt, or, when
 * the stored value is the literal "Salt", generates a fresh one with GenService and shows that
 * instead. OK writes the text box back into the shared Pref and saves it through UtilService, and
 * an empty box is refused.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using KeyGen.Objects;
using KeyGen.Services;

namespace KeyGen
{
    /// <summary>
    /// Interaction logic for SaltForm.xaml
    /// </summary>
    public partial class SaltForm
    {
        private readonly Pref _preferences;

        public SaltForm(Pref preferences)
        {
            InitializeComponent();
            _preferences = preferences;
            // The literal "Salt" is treated as no salt chosen yet; passing null sender and args
            // works because the handler ignores both.
            if (_preferences.Salt != "Salt")
                SaltValue.Text = _preferences.Salt;
            else
                GenerateNewSalt_Click(null, null);
        }

        private void GenerateNewSalt_Click(object sender, RoutedEventArgs e)
        {
            // DelimiterCount 0 never equals the per-character counter, which starts at 1, so the
            // salt gets no delimiters: 20 mixed-case letters and digits, one key, no prefix or
            // suffix.
            var settings = new Settings {DelimiterCount = 0};
            settings.KeyLength = 20;
            settings.KeysToGenerate = 1;
            settings.TypeOfDelimiter = Settings.DelimiterType.Hyphen;
            settings.TypeOfKey = Settings.KeyType.AlphaNumeric;
            settings.OtherDelimiter = string.Empty;
            settings.Prefix = string.Empty;
            settings.Suffix = string.Empty;
            var gs = new GenService(settings);
            // Generation blocks this thread until the loop ends, so the finished handler fills the
            // text box before this call returns.
            gs.OnFinished += KeyGenOnFinished;
            gs.GenerateMixedCaseAlphaNumeric();
        }

        private void KeyGenOnFinished(object myObject, KeyArgs myArgs)
        {
            // Takes the first generated key; with KeysToGenerate set to 1 there is only one.
            SaltValue.Text = myArgs.Keys
                                  .Select(t => t.Key).FirstOrDefault().ToString();
        }

        private void MsgBox(string msg, MessageBoxImage icon)
        {
            MessageBox.Show(msg, "Encryption Salt", MessageBoxButton.OK, icon);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (SaltValue.Text.Length == 0)
            {
                MsgBox("You must provide a salt value.  This can be any string of characters and numbers.", MessageBoxImage.Hand);
                return;
            }
            else
            {
                // Any non-empty text is accepted as the salt, not only generated values.
                _preferences.Salt = SaltValue.Text;
                var util = new UtilService();
                util.SavePreferences(_preferences);
            }
            Close();
        }
    }
}
