using Newtonsoft.Json.Linq;

/// <summary>
/// A bucket query: the clause (null: all objects), the order and how many objects at most.
/// </summary>
public class CloudQuery
{
    readonly CloudClause m_clause;
    string m_orderBy;
    bool m_descending;

    /// <summary>Most objects to fetch; 0 for all.</summary>
    public int Limit { get; set; }

    public CloudQuery(CloudClause clause)
    {
        m_clause = clause;
    }

    public CloudQuery OrderBy(string field, bool descending)
    {
        m_orderBy = field;
        m_descending = descending;
        return this;
    }

    internal JObject ToJson(string paginationKey)
    {
        var bucketQuery = new JObject { ["clause"] = m_clause == null ? new JObject { ["type"] = "all" } : m_clause.ToJson() };
        if (m_orderBy != null)
        {
            bucketQuery["orderBy"] = m_orderBy;
            bucketQuery["descending"] = m_descending;
        }
        var json = new JObject { ["bucketQuery"] = bucketQuery };
        if (Limit > 0)
            json["bestEffortLimit"] = Limit;
        if (paginationKey != null)
            json["paginationKey"] = paginationKey;
        return json;
    }
}
