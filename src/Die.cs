/// <summary>
/// Builds a localized chat line for a death: OnAttacked names both the killer and the killed, and
/// Fall names only the killed. JLang.Get chooses between the English and Korean text, and an
/// unknown type returns a fixed English fallback.
/// </summary>
public static class Die
{
    public enum Type
    {
        OnAttacked,
        Fall
    }

    public static string GetChatMsg(Type _type, string _killed, string _killer = "")
    {
        switch (_type)
        {
            case Type.OnAttacked:
            {
                var en = _killer + " punished " + _killed + ".";
                var ko = _killer + "이 " + _killed + "을 처치했습니다.";
                return JLang.Get(en, ko);
            }
            case Type.Fall:
            {
                var en = _killed + " falled.";
                var ko = _killed + "가 낙사했습니다.";
                return JLang.Get(en, ko);
            }
            default:
                return "undefined death";
        }
    }
}
