/*
 * Carries what a container reports back from Load: an error flag and its message.
 */
namespace Modding
{
    public class ModLoadState
    {
        public bool Error;
        public string ErrorText;
    }
}
