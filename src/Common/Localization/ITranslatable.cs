namespace Common.Localization
{
  /// <summary>
  /// A format argument that renders itself in a language.
  /// </summary>
  public interface ITranslatable
  {
    string Translate(Translator translator, string lang);
  }
}
