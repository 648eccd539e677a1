/// <summary>
/// The store channel a build is published on (GameEnviroment.EditorChannel).
/// </summary>
public enum Channel
{
    GooglePlay,
    RalsaVio,
    oppo_India,
}
