/*
 * Defines a bucket whose request URL template depends on its scope and whose header parameters
 * come from one shared file-server record, loaded by querying an application bucket and cached in
 * a static field.
 */
using System.Collections.Generic;

public class CloudFileBucket : CloudBucket
{
	private static CloudObject m_fileServer;

	 public CloudFileBucket(string name, BucketScope scope = BucketScope.Application):base(name, scope)
	{
		Scope = scope;
		Name = name;
		switch(Scope)
		{
		case BucketScope.Application:
			m_url = "{0}/api/apps/{1}/buckets/{2}/{3}";
			break;
		case BucketScope.Group:
			m_url = "{0}/api/apps/{1}/groups/{2}/buckets/{3}/{4}";
			break;
		case BucketScope.User:
			m_url = "{0}/api/apps/{1}/users/me/buckets/{2}/{3}";
			break;
		}
		// Only buckets built after LoadFileServerInfo's query has stored a record get these
		// headers.
		if (m_fileServer != null) {
			HeadPars = new HeadParameters()
			{
				AppId = m_fileServer["AppId"].ToString(),
				Appkey = m_fileServer["AppKey"].ToString(),
				Token = m_fileServer["Token"].ToString(),
				ServerType = CloudServerType.Kii,
				Url = m_fileServer["Url"].ToString(),					
			};
		}
	}

	public static void LoadFileServerInfo() {
		// An empty or failed result leaves the field null, so a later call queries again.
		if (m_fileServer == null) {
			CloudBucket bucket = new CloudBucket ("FileServerBucket", BucketScope.Application);
			bucket.Query ((CloudQuery)null, delegate(List<CloudObject> list, CloudRequestState state) {
				if (state.ResponseSuccess) {
					if (list.Count > 0) {
						m_fileServer = list [0];
					} else {
						CloudLog.LogError ("you didn't config file server!");
					}
				} else {
					CloudLog.Log ("load file server faile!");
				}
			});
		}
	}
}
