/*
 * Extension overloads forwarding to Translator.Render with argument translation on; the
 * format-only overload passes no arguments, so no string.Format is applied.
 */
namespace Common.Localization
{
  public static class TranslatorUtils
  {
    public static string Render(this Translator translator, string lang, string fmt)
    {
      return translator.Render(lang, fmt, null);
    }

    public static string Render(this Translator translator, string lang, string fmt, params object[] args)
    {
      return translator.Render(lang, fmt, args);
    }
  }
}
