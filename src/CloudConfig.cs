using System.Collections.Generic;

/// <summary>
/// Configuration files downloaded from the server: file name -> content.
/// </summary>
public class CloudConfig
{
    public Dictionary<string, string> LocalMap = new Dictionary<string, string>();
}
