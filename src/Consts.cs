/// <summary>
/// Names of server flags.
/// </summary>
public class Consts
{
    /// <summary>Server flag: "0" hides the video icon.</summary>
    public const string Experiment_VideoIcon = "Experiment_VideoIcon";
}
