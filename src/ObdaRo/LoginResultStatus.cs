namespace ObdaRo
{
    /// <summary>How a login attempt ended; the server's 404 and 403 map to UnknownEMail and WrongPassword.</summary>
    public enum LoginResultStatus
    {
        Success,
        UnknownEMail,
        WrongPassword,
        OtherConnectionProblem,
        UnknownSelfTrainingLoginID
    }
}
