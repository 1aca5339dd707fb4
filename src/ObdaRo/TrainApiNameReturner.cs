namespace ObdaRo
{
    /// <summary>Names a training in the server's endpoint paths, e.g. "VIME" in "api/saveVIMEParam"; the hint picks among modes.</summary>
    public interface TrainApiNameReturner<THint>
    {
        string GetTrainAPIName(THint trainAPIApiNameHint);
    }
}
