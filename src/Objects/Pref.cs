/*
 * Mutable holder for the saved license key and encryption salt; the key and salt dialogs write
 * into a shared instance and persist it through UtilService.
 */
namespace KeyGen.Objects
{
    public class Pref
    {
        private string _key;
        private string _salt;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Salt
        {
            get { return _salt; }
            set { _salt = value; }
        }
    }
}
