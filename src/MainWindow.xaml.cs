using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using KeyGen.Objects;
using KeyGen.Services;
using Microsoft.Win32;

namespace KeyGen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private const string VersionUrl = "http://www.dorvenex.example/KeyGenLite/Version.xml";
        private readonly Pref _preferences;
        private GenService _genService;
        private ConcurrentDictionary<string, string> _keys;

        public MainWindow()
        {
            InitializeComponent();
            var util = new UtilService();
            _preferences = util.LoadPreferences();
            KeyTypeList.ItemsSource = Enum.GetValues(typeof(Settings.KeyType));
            KeyTypeList.SelectedIndex = 0;
            DelimiterTypeList.ItemsSource = Enum.GetValues(typeof(Settings.DelimiterType));
            DelimiterTypeList.SelectedItem = Settings.DelimiterType.Hyphen;
        }

        private void Generate_Click(object sender, RoutedEventArgs e)
        {
            int keyLength, keysToGenerate, delimiterCount;
            if (!ReadNumber(KeyLength, "key length", out keyLength)
                || !ReadNumber(KeysToGenerate, "number of keys", out keysToGenerate)
                || !ReadNumber(DelimiterCount, "characters between delimiters", out delimiterCount))
                return;
            var settings = new Settings {DelimiterCount = delimiterCount};
            settings.KeyLength = keyLength;
            settings.KeysToGenerate = keysToGenerate;
            settings.TypeOfDelimiter = (Settings.DelimiterType)DelimiterTypeList.SelectedItem;
            settings.TypeOfKey = (Settings.KeyType)KeyTypeList.SelectedItem;
            settings.OtherDelimiter = OtherDelimiter.Text;
            settings.Prefix = Prefix.Text;
            settings.Suffix = Suffix.Text;
            // The Generate methods block, and the service lowers the priority of the thread that
            // creates it, so both happen on a worker thread.
            Task.Run(() =>
            {
                var gs = new GenService(settings);
                _genService = gs;
                gs.OnGenerate += (o, args) => ShowStatus(args.Message);
                gs.OnFinished += KeyGenOnFinished;
                switch (settings.TypeOfKey)
                {
                    case Settings.KeyType.Numeric:
                        gs.GenerateNumeric();
                        break;
                    case Settings.KeyType.Alphabetic:
                        gs.GenerateAlphabetic();
                        break;
                    case Settings.KeyType.AlphaNumeric:
                        gs.GenerateAlphaNumeric();
                        break;
                    case Settings.KeyType.MixedCaseAlphaNumeric:
                        gs.GenerateMixedCaseAlphaNumeric();
                        break;
                }
            });
        }

        private void KeyGenOnFinished(object myObject, KeyArgs myArgs)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _keys = myArgs.Keys;
                Status.Text = myArgs.Message;
            }));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (_genService != null)
                _genService.CancelGenerate();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_keys == null || _keys.IsEmpty)
            {
                MsgBox("You must generate keys before saving them.", MessageBoxImage.Hand);
                return;
            }
            var dialog = new SaveFileDialog
            {
                Filter = "Encrypted keys (*.dat)|*.dat|Text (*.txt)|*.txt|XML (*.xml)|*.xml|CSV (*.csv)|*.csv|JSON (*.json)|*.json"
            };
            if (dialog.ShowDialog(this) != true)
                return;
            string filename = dialog.FileName;
            int format = dialog.FilterIndex;
            string salt = _preferences.Salt;
            ConcurrentDictionary<string, string> keys = _keys;
            Task.Run(() =>
            {
                var ss = new StoreService();
                ss.OnStore += (o, args) => ShowStatus(args.Message);
                ss.OnFinishedStoring += (o, args) => Dispatcher.BeginInvoke(new Action(() =>
                    MsgBox(args.Message, args.Success ? MessageBoxImage.Information : MessageBoxImage.Hand)));
                switch (format)
                {
                    case 1:
                        ss.SaveKeyToCustomFormat(salt, filename, keys);
                        break;
                    case 2:
                        ss.SaveKeyToPlainTextFormat(filename, keys);
                        break;
                    case 3:
                        ss.SaveKeyToXMLFormat(filename, keys);
                        break;
                    case 4:
                        ss.SaveKeyToCSVFormat(filename, keys);
                        break;
                    case 5:
                        ss.SaveKeyToJSONFormat(filename, keys);
                        break;
                }
            });
        }

        private void Salt_Click(object sender, RoutedEventArgs e)
        {
            new SaltForm(_preferences) {Owner = this}.ShowDialog();
        }

        private void LicenseKey_Click(object sender, RoutedEventArgs e)
        {
            new KeyForm(_preferences) {Owner = this}.ShowDialog();
        }

        private void CheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            decimal latest = 0;
            try
            {
                var util = new UtilService();
                latest = util.ParseVersion(VersionUrl);
            }
            catch (Exception)
            {
            }
            if (latest == 0)
                MsgBox("The check for updates could not be made. Please try again later.", MessageBoxImage.Warning);
            else if (latest > UtilService.GetAppVersion())
                MsgBox("Version " + latest + " is available.", MessageBoxImage.Information);
            else
                MsgBox("You have the latest version.", MessageBoxImage.Information);
        }

        /// <summary>
        /// The services raise their events on other threads, so the text is set on the UI thread.
        /// </summary>
        private void ShowStatus(string msg)
        {
            Dispatcher.BeginInvoke(new Action(() => Status.Text = msg));
        }

        private bool ReadNumber(TextBox box, string name, out int value)
        {
            if (int.TryParse(box.Text, out value))
                return true;
            MsgBox("You must enter a whole number for the " + name + ".", MessageBoxImage.Hand);
            return false;
        }

        private void MsgBox(string msg, MessageBoxImage icon)
        {
            MessageBox.Show(msg, "Key Generator", MessageBoxButton.OK, icon);
        }
    }
}
