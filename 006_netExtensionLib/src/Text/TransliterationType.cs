/*
 * Selects a transliteration standard, with explicitly fixed integer values.
 */
namespace netExtensionLib.Text
{
    public enum TransliterationType
    {
        Gost = 0,
        ISO = 1,
    }
}
