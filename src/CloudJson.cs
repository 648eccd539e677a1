using Newtonsoft.Json.Linq;

/// <summary>
/// The JSON fields of a cloud object or account (CloudObject, CloudUser): read and set by key.
/// </summary>
public abstract class CloudJson
{
    protected JObject m_data = new JObject();

    public JToken this[string key]
    {
        get { return m_data[key]; }
        set { m_data[key] = value; }
    }

    public T Get<T>(string key, T defaultValue = default(T))
    {
        JToken token = m_data[key];
        return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
    }
}
