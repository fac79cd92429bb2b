public static class Die
{
    public enum Type
    {
        OnAttacked,
        Fall
    }

    /// <summary>
    /// _killer is used only for OnAttacked; the first string passed to JLang.Get is English, the
    /// second Korean.
    /// </summary>
    public static string GetChatMsg(Type _type, string _killed, string _killer = "")
    {
        switch (_type)
        {
            case Type.OnAttacked:
            {
                var temp = _killer + " punished " + _killed + ".";
                var temp2 = _killer + "이 " + _killed + "을 처치했습니다.";
                return JLang.Get(temp, temp2);
            }
            case Type.Fall:
            {
                var temp = _killed + " falled.";
                var temp2 = _killed + "가 낙사했습니다.";
                return JLang.Get(temp, temp2);
            }
            default:
                return "undefined death";
        }
    }
}
