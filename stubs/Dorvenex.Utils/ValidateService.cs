// Stand-in for the maker's licence-check library, which is not served by any registry.
// It lets the program build and run; it accepts no licence key at all.
namespace Dorvenex.Utils
{
    public class ValidateService
    {
        public bool ValidateKey(string productKey, string key)
        {
            return false;
        }
    }
}
