/*
 * Pad UI languages; SetLanguage also has an overload that takes a short language-name string.
 */
namespace Sig.DeviceAPI
{
    public enum Language
    {
        English = 0,
        French = 1,
        German = 2,
        Spanish = 3,
        Italian = 4,
        Russian = 5
    }
}
