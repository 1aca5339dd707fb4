/// <summary>
/// The client version sent with every server request (at most 10 characters).
/// </summary>
public static class ClientVer
{
    public const string v = "1.0.0";
}
