/// <summary>
/// Static shortcuts to TextManager.get().GetText: a plain key lookup, one that fills in variables,
/// and one for a given language with an optional fallback.
/// </summary>
public class __ {

	public __ () {}

    public static string l(string key)
    {
        return TextManager.get().GetText(key);
    }

    public static string lVar(string key, params string[] variables)
    {
        return TextManager.get().GetText(key, variables);
    }

    public static string l(string key, string lang)
    {
        return l(key, lang, null);
    }

    public static string l(string key, string lang, string fallback = null)
    {
        return TextManager.get().GetText(key, lang, fallback);
    }
}
