namespace KeyGen.Objects
{
    /// <summary>
    /// Holds the options of one key generation run and the character sets the keys are drawn from.
    /// </summary>
    public class Settings
    {
        public const string NUMBERS = "0123456789";
        public const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string MIXED_CASE_ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public enum DelimiterType
        {
            Comma,
            Hyphen,
            Other
        }

        public enum KeyType
        {
            Numeric,
            Alphabetic,
            AlphaNumeric,
            MixedCaseAlphaNumeric
        }

        private int _delimiterCount;
        private int _keyLength;
        private int _keysToGenerate;
        private string _otherDelimiter;
        private string _prefix;
        private string _suffix;
        private DelimiterType _typeOfDelimiter;
        private KeyType _typeOfKey;

        public int DelimiterCount
        {
            get { return _delimiterCount; }
            set { _delimiterCount = value; }
        }

        public int KeyLength
        {
            get { return _keyLength; }
            set { _keyLength = value; }
        }

        public int KeysToGenerate
        {
            get { return _keysToGenerate; }
            set { _keysToGenerate = value; }
        }

        public string OtherDelimiter
        {
            get { return _otherDelimiter; }
            set { _otherDelimiter = value; }
        }

        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }

        public DelimiterType TypeOfDelimiter
        {
            get { return _typeOfDelimiter; }
            set { _typeOfDelimiter = value; }
        }

        public KeyType TypeOfKey
        {
            get { return _typeOfKey; }
            set { _typeOfKey = value; }
        }
    }
}
