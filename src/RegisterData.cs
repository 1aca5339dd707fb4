/// <summary>
/// Two shared static prefill strings, for email and password, both starting empty.
/// </summary>
public static class RegisterData
{
    public static string EmailPrefillValue = "";
    public static string PasswordPrefillValue = "";


}
