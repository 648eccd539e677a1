/*
 * Keeps public fields of LocalUser.Current in step with the cloud user record held by
 * CloudLoginManager. At construction, reflection gathers every field marked with a CloudSyncFlag
 * and keys it by its cloud key. InitCustomerSyncMethod later registers array sizes and per-key
 * custom delegates, and hooks handlers onto CloudLoginManager's upload, download and rollback
 * events. SyncDataToCloud merges local values into the cloud record according to each flag's
 * UploadMode. SyncDataToClient runs a coroutine that waits for GlobalVars.InitFinished, merges
 * cloud values into the local fields by DownloadMode, saves them through DB and then calls the
 * callback. CoverWithServerData overwrites every registered field with the cloud value, whatever
 * its mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GameAnalyticsSDK.Wrapper;

using Newtonsoft.Json.Linq;


/// <summary>
/// 用于管理Cloud和本地的同步
/// 特性Attribute:
/// 1.CloudSyncFlag 用于实现基础类型数据和Cloud的同步，必须准从驼峰命名链，且与cloud数据的key相同
/// 2.CloudSyncCustomer 用于实现自定义类型的同步，比如map 或list，暂时不能使用
/// Customer默认实现的类型，int[] 使用“,”逗号分隔数字实现的类型
/// </summary>
public class CloudSyncManager
{
	/// <summary>
	/// Set by the constructor, so the most recently constructed manager replaces any earlier one.
	/// </summary>
	public static CloudSyncManager Instance;

	/// <summary>
	/// Maps each cloud key to its flag, whose Property is the LocalUser field it syncs. Only Init
	/// fills it, and both sync directions walk it in dictionary order.
	/// </summary>
	private Dictionary<string, CloudSyncFlag> m_cloudSyncFlagMap = new Dictionary<string, CloudSyncFlag>();
	/// <summary>
	/// Download delegates keyed by cloud key. They are called only for flags whose DownloadMode is
	/// Customer.
	/// </summary>
	private Dictionary<string, Action> m_customerSyncToClientMap = new Dictionary<string, Action>();
	/// <summary>
	/// Upload delegates keyed by cloud key. They are called only for flags whose UploadMode is
	/// Customer.
	/// </summary>
	private Dictionary<string, Action> m_customerSyncToServerMap = new Dictionary<string, Action>();
	/// <summary>
	/// Element count per cloud key for int[] fields. Every int[] field synced by a merge mode or
	/// covered from the server needs an entry here, because the indexer throws KeyNotFoundException
	/// for a missing key.
	/// </summary>
	private Dictionary<string, int> m_arraySizeMap = new Dictionary<string, int>();
	public CloudSyncManager()
    {
		// LocalUser.Current must already exist, because Init reads its type right after this
		// assignment.
		Instance = this;
		Init();
	}

	void Init()
    {
		// GetFields() with no binding flags returns only public fields, so private fields are
		// never synced even when they carry the attribute.
		var fieldList = LocalUser.Current.GetType().GetFields().ToList();
		foreach(var field in fieldList)
        {
			var attrs = field.GetCustomAttributes(false).ToArray();
			if(attrs.Length > 0)
            {
				// Only the first attribute is examined. A CloudSyncFlag listed after another
				// attribute on the same field is therefore ignored.
				var flag1 = attrs[0] as CloudSyncFlag;

				if (flag1 != null)
                {
					// Stores the FieldInfo on the attribute instance, so every later sync reads
					// and writes the field through flag.Property.
					flag1.Property = field;
					// Add throws if two fields declare the same CloudKey, so each cloud key must
					// be unique across LocalUser.
					m_cloudSyncFlagMap.Add(flag1.CloudKey, flag1);
				}
			}
        }
    }

	/// <summary>
	/// Both maps use Add, so registering the same cloud key twice throws ArgumentException.
	/// </summary>
	public void AddCustomerSyncMethod(string cloudkey, Action toClient, Action toCloud)
    {
		m_customerSyncToClientMap.Add(cloudkey, toClient);
		m_customerSyncToServerMap.Add(cloudkey, toCloud);
    }

	public void AddArraySize(string cloudkey, int size)
    {
		// Add throws on a duplicate key, so each array key can be given one size only.
		m_arraySizeMap.Add(cloudkey, size);
    }

	/// <summary>
	/// 将数据同步到云
	/// </summary>
	public void SyncDataToCloud()
	{
		// Each field is read by reflection. Its type is then tested by separate if statements, so
		// a field type that none of them matches leaves the cloud value untouched.
		foreach (var key in m_cloudSyncFlagMap.Keys)
		{
			var flag = m_cloudSyncFlagMap[key];
			var val = flag.Property.GetValue(LocalUser.Current);
			// UseBetter uploads the larger of the local and cloud values. For example, local 12
			// and cloud 9 write 12, while local 7 and cloud 9 write 9.
			if(flag.UploadMode == CloudSyncMode.UseBetter)
            {
				if (val == null)
					continue;
                if (flag.Property.FieldType == typeof(int))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToInt32(val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
                }
                if (flag.Property.FieldType == typeof(long))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToInt64(val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
				}
				if (flag.Property.FieldType == typeof(float))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToSingle(val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
				}
				// The cloud string is parsed to an array and a fresh result of exactly size
				// elements is built. Each local index takes the maximum when the cloud array also
				// has that index and the local value otherwise. Local entries beyond size are
				// dropped, and result slots beyond the local length stay 0. With local [3,1,0],
				// cloud [2,2] and size 3, the result is [3,2,0].
				if (flag.Property.FieldType == typeof(int[]))
                {
					int size = m_arraySizeMap[key];
					int[] array1 = val as int[];
					int[] array2 = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
					int[] result = new int[size];
					for(int i = 0; i < array1.Length; i++)
                    {
						if(i < array2.Length)
                        {
							result[i] = Math.Max(array1[i], array2[i]);		
                        }
						else if(i < result.Length)
                        {
							result[i] = array1[i];
                        }
                        else
                        {
							break;
                        }
                    }
					// The merged array is written back as a string, the same form that
					// TransStringToIntArray reads on download.
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = StringHelper.TransArrayIntToString(result);
				}
			}
			else if(flag.UploadMode == CloudSyncMode.UseLower)
            {
				if (val == null)
                    continue;
                if (flag.Property.FieldType == typeof(int))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToInt32(val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
				}
				if (flag.Property.FieldType == typeof(long))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToInt64(val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));

				}
				if (flag.Property.FieldType == typeof(float))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToSingle(val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));

				}
				if (flag.Property.FieldType == typeof(int[]))
                {
					int size = m_arraySizeMap[key];
					int[] array1 = val as int[];
					int[] array2 = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
					int[] result = new int[size];
					for (int i = 0; i < array1.Length; i++)
					{
						if (i < array2.Length)
						{
							result[i] = Math.Min(array1[i], array2[i]);
						}
						else if (i < result.Length)
						{
							result[i] = array1[i];
						}
						else
						{
							break;
						}
					}
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = StringHelper.TransArrayIntToString(result);
				}
			}
			else if (flag.UploadMode == CloudSyncMode.UseClient)
			{
				if (val == null)
					continue;
                
                if (flag.Property.FieldType == typeof(int))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (int)val;
				}
				if (flag.Property.FieldType == typeof(long))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (long)val;
                }
				if (flag.Property.FieldType == typeof(float))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (float)val;
				}
				if (flag.Property.FieldType == typeof(string))
                {
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = val.ToString();
				}
			}
			else if (flag.UploadMode == CloudSyncMode.Customer)
			{
				if (m_customerSyncToServerMap.ContainsKey(flag.CloudKey))
					m_customerSyncToServerMap[flag.CloudKey]();
				else
					Debug.LogError("[Sync]Key = " + flag.CloudKey + " not found!");
			}
        }
	}
	/// <summary>
	/// 将Local数据同步成Cloud数据
	/// 本地若没有，那肯定是和Cloud一样的，不用做处理
	/// 应调用至少一次
	/// </summary>
	public void SyncDataToClient(Action callback)
	{
		// A second call before the coroutine ends replaces the pending callback. The coroutine
		// reads this field only at its end, so it runs the latest callback.
		m_LoadServerDataCallback = callback;;
		BaseApplication.BaseSingleton.StartCoroutine(_SyncDataToClient());
	}

	/// <summary>
	/// Held until _SyncDataToClient finishes. It is cleared after it is called so it runs once.
	/// </summary>
	private Action m_LoadServerDataCallback = null;

	private IEnumerator _SyncDataToClient()
	{
		// Yields one frame at a time until global initialisation is done, so the merge never runs
		// against a half-built game state.
		while (!GlobalVars.InitFinished)
		{
			yield return 0;
		}

		// Each key is handled in its own try block and followed by a one-frame yield. A failing
		// key is logged and skipped, and a full sync takes at least one frame per key.
		foreach (var key in m_cloudSyncFlagMap.Keys)
		{
            try
            {
				var flag = m_cloudSyncFlagMap[key];
				var val = flag.Property.GetValue(LocalUser.Current);
				// Every local write also goes to DB under the field name (flag.Property.Name), not
				// under the cloud key.
				if (flag.DownloadMode == CloudSyncMode.UseBetter)
				{
					if (flag.Property.FieldType == typeof(int))
					{
						int value = Math.Max(Convert.ToInt32(val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetInt(flag.Property.Name, value);
					}
                    if (flag.Property.FieldType == typeof(long))
                    {
						long value = Math.Max(Convert.ToInt64(val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetLong(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(float))
					{
						float value = Math.Max(Convert.ToSingle(val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetFloat(flag.Property.Name, value);
					}
					// An empty local array is first replaced by a zero array as long as the cloud
					// array. Elements are then merged in place over the cloud array's length. For
					// example, local [1,3] and cloud [2,2] become [2,3].
					if (flag.Property.FieldType == typeof(int[]))
					{
						int size = m_arraySizeMap[key];
						int[] array1 = val as int[];
						int[] array2 = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						if(array1.Length == 0)
                        {
							array1 = new int[array2.Length];
                        }
						for (int i = 0; i < array2.Length; i++)
						{
							array1[i] = Math.Max(array1[i], array2[i]);
						}
						flag.Property.SetValue(LocalUser.Current, array1);
						DB.SetIntArray(flag.Property.Name, array1);
					}
				}
				else if (flag.DownloadMode == CloudSyncMode.UseLower)
				{
					if (flag.Property.FieldType == typeof(int))
					{
						int value = Math.Min(Convert.ToInt32(val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetInt(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(long))
					{
						long value = Math.Min(Convert.ToInt64(val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetLong(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(float))
					{
						float value = Math.Min(Convert.ToSingle(val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetFloat(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(int[]))
					{
						int size = m_arraySizeMap[key];
						int[] array1 = val as int[];
						int[] array2 = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						if (array1.Length == 0)
						{
							array1 = new int[array2.Length];
						}
						for (int i = 0; i < array2.Length; i++)
						{
							array1[i] = Math.Min(array1[i], array2[i]);
						}
						flag.Property.SetValue(LocalUser.Current, array1);
						DB.SetIntArray(flag.Property.Name, array1);
					}
				}
				else if (flag.DownloadMode == CloudSyncMode.UseServer)
				{
					if (flag.Property.FieldType == typeof(int))
					{
						int value = CloudLoginManager.Instance.CurrentUser.Get<int>(key);
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetInt(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(long))
					{
						long value = CloudLoginManager.Instance.CurrentUser.Get<long>(key);
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetLong(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(string))
					{
						string value = CloudLoginManager.Instance.CurrentUser.Get<string>(key);
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetString(flag.Property.Name, value);
					}
					if (flag.Property.FieldType == typeof(float))
					{
						float value = CloudLoginManager.Instance.CurrentUser.Get<float>(key);
						flag.Property.SetValue(LocalUser.Current, value);
						DB.SetFloat(flag.Property.Name, value);
					}
				}
				else if(flag.DownloadMode == CloudSyncMode.Mix)
				{
					if (flag.Property.FieldType == typeof(int))
					{
						string key2 = flag.Property.Name + "_Change";
						int uploadedVal = DB.GetInt(key2, 0);
						int serverVal = CloudLoginManager.Instance.CurrentUser.Get<int>(key);
						int curVal = (int)val;
						int newVal = 0;
						if (curVal != uploadedVal + serverVal)
                        {
							newVal = serverVal;
                        } else
                        {
							newVal = curVal;
						}
						flag.Property.SetValue(LocalUser.Current, newVal);
						DB.SetInt(flag.Property.Name, newVal);
						DB.DeleteKey(key2);
					}
                    else if(flag.Property.FieldType == typeof(long))
                    {
						string key2 = flag.Property.Name + "_Change";
						long uploadedVal = DB.GetInt(key2, 0);
						long serverVal = CloudLoginManager.Instance.CurrentUser.Get<long>(key);
						long curVal = (long)val;
						long newVal = 0;
						if (curVal != uploadedVal + serverVal)
						{
							newVal = serverVal;
						}
						else
						{
							newVal = curVal;
						}
						flag.Property.SetValue(LocalUser.Current, newVal);
						DB.SetLong(flag.Property.Name, newVal);
						DB.DeleteKey(key2);
					}
                    else if(flag.Property.FieldType == typeof(float))
                    {
						string key2 = flag.Property.Name + "_Change";
						float uploadedVal = DB.GetInt(key2, 0);
						float serverVal = CloudLoginManager.Instance.CurrentUser.Get<float>(key);
						float curVal = (float)val;
						float newVal = 0;
						if (curVal != uploadedVal + serverVal)
						{
							newVal = serverVal;
						}
						else
						{
							newVal = curVal;
						}
						flag.Property.SetValue(LocalUser.Current, newVal);
						DB.SetFloat(flag.Property.Name, newVal);
						DB.DeleteKey(key2);
					}
                    else if(flag.Property.FieldType == typeof(int[]))
                    {
						// Elements are checked in order. The first element that differs from
						// change plus cloud replaces the whole array with the cloud array and
						// stops. An empty local array takes the cloud array directly. For example,
						// cloud [5,5] with change [1,0] keeps a local [6,5], but turns a local
						// [6,4] into [5,5].
						string key2 = flag.Property.Name + "_Change";
						int size = m_arraySizeMap[key];
						int[] curVals = val as int[];
						int[] serverVals = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						int[] uploadedVals = DB.GetIntArray(key2, 0, size);
						if(curVals.Length > 0)
                        {
							for(int i = 0; i < serverVals.Length; i++)
                            {
								int uploadedVal = uploadedVals[i] + serverVals[i];
								if (curVals[i] != uploadedVal)
								{
									curVals = serverVals;
									break;
								}
								else
								{
									curVals[i] = uploadedVal;
								}
							}
                        } else
                        {
							curVals = serverVals;
                        }
						flag.Property.SetValue(LocalUser.Current, curVals);
						DB.SetIntArray(flag.Property.Name, curVals);
						DB.DeleteKey(key2);
					}
				}
				else if(flag.DownloadMode == CloudSyncMode.Customer)
                {
					if(m_customerSyncToClientMap.ContainsKey(flag.CloudKey))
						m_customerSyncToClientMap[flag.CloudKey]();
					else
						Debug.LogError("[Sync]Key = " + flag.CloudKey + " not found!");
				}
            }
			catch
            {
				// Any exception for this key, such as a missing array size or a failed cast, is
				// logged together with the key, and the loop continues with the next key.
				Debug.LogError("自动同步错误，请检查LocalUser中的配置 " + key);
            }
			yield return 0;
		}

        // Runs only after every key has been processed.
        if (m_LoadServerDataCallback != null)
        {
			m_LoadServerDataCallback();
        }
		m_LoadServerDataCallback = null;

        yield return 0;
	}
	/// <summary>
	/// 强制使用云端数据覆盖本地数据
	/// </summary>
	public void CoverWithServerData()
    {
		// Runs synchronously and ignores both modes and the InitFinished wait, so Customer keys
		// are overwritten too. Any type other than int, long, float or int[] is read from the
		// cloud as a string.
		foreach (var key in m_cloudSyncFlagMap.Keys)
		{
			var flag = m_cloudSyncFlagMap[key];
			if (flag.Property.FieldType == typeof(int))
			{
				int value = CloudLoginManager.Instance.CurrentUser.Get<int>(key);
				flag.Property.SetValue(LocalUser.Current, value);
				DB.SetInt(flag.Property.Name, value);
			}
			else if (flag.Property.FieldType == typeof(long))
			{
				long value = CloudLoginManager.Instance.CurrentUser.Get<long>(key);
				flag.Property.SetValue(LocalUser.Current, value);
				DB.SetLong(flag.Property.Name, value);
			}
			else if (flag.Property.FieldType == typeof(float))
			{
				float value = CloudLoginManager.Instance.CurrentUser.Get<float>(key);
				flag.Property.SetValue(LocalUser.Current, value);
				DB.SetFloat(flag.Property.Name, value);
			}
			else if(flag.Property.FieldType == typeof(int[]))
            {
				int size = m_arraySizeMap[key];
				int[] array =StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
				flag.Property.SetValue(LocalUser.Current, array);
				DB.SetIntArray(flag.Property.Name, array);
			}
			else
			{
				string value = CloudLoginManager.Instance.CurrentUser.Get<string>(key);
				flag.Property.SetValue(LocalUser.Current, value);
				DB.SetString(flag.Property.Name, value);
			}
		}
	}

    #region 指定KEY的同步规质
    /// <summary>
    /// Call this once after CloudLoginManager.Instance exists and before any sync touches int[]
    /// fields. A second call would subscribe the handlers again and then throw on the duplicate
    /// AddArraySize keys.
    /// </summary>
    public void InitCustomerSyncMethod()
    {
		CloudLoginManager.Instance.OnUploadDataToServer += Instance_OnUploadDataToServer;
		CloudLoginManager.Instance.OnDownloadDataFromServer += Instance_OnDownloadDataToClient;
		CloudLoginManager.Instance.OnRollbackDataFromServer += Instance_OnRollbackDataFromServer;

		AddArraySize("Stars", CapsConfig.TotalStageCount);
		AddArraySize("Scores", CapsConfig.TotalStageCount);
		// The riddle star and score arrays hold three entries per riddle level, while the riddle
		// progress arrays hold one entry per level.
		AddArraySize("RiddleStars", RiddleManager.MAX_LEVEL * 3);
		AddArraySize("RiddleScores", RiddleManager.MAX_LEVEL * 3);
		AddArraySize("RiddleProgress", RiddleManager.MAX_LEVEL);
		AddArraySize("RiddleRewardProgress", RiddleManager.MAX_LEVEL);
		AddArraySize("ActivityLevelRewardGet", ActivityManager.MAX_LEVEL);
		AddArraySize("HasBuyGiftBags", CapsConfig.GiftBags.Count);
		AddArraySize("HasPassedChallenge", 5);

		// On download, the cloud pet string is passed to PetManager. On upload, the cloud string
		// is replaced by the string GetBetterPetStr builds from it.
		AddCustomerSyncMethod("Pets", () =>
		{
			PetManager.Singleton.LoadServerPets(CloudLoginManager.Instance.CurrentUser.Pets);
		}, () =>
		{
			CloudLoginManager.Instance.CurrentUser.Pets = PetManager.Singleton.GetBetterPetStr(CloudLoginManager.Instance.CurrentUser.Pets);
		});

		// Download does nothing for this key. Upload writes the ids of the pets used in the
		// challenge as a comma-separated list, for example "2,5", or "0,0,0" when the list is
		// empty.
		AddCustomerSyncMethod("PetInChallenge", () =>
		{
		}, () =>
		{
			string pets = "0,0,0";
			if (PetManager.Singleton.PetsUsedInChallenge.Count > 0)
			{
				pets = string.Empty;
				foreach (var petEnum in PetManager.Singleton.PetsUsedInChallenge)
				{
					if (pets.Length > 0)
					{
						pets += ",";
					}
					pets += petEnum.ToInt().ToString();
				}
			}
			CloudLoginManager.Instance.CurrentUser.PetInChallenge = pets;
		});

		// An empty HeadUrl gets a random head id from 1 to 6, because Random.Next excludes its
		// upper bound. This id is stored in the cloud and in LocalHead. An http URL starts an
		// image download only when no head image is cached yet. A numeric value is also persisted
		// to DB under "LocalHead".
		AddCustomerSyncMethod("HeadUrl", () =>
		{
			string headUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			if(string.IsNullOrEmpty(headUrl))
            {
				System.Random random = new System.Random();
				int num = random.Next(1, 7);
				CloudLoginManager.Instance.CurrentUser.HeadUrl = num.ToString();
				LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			}
			else
			{

				if (headUrl.Contains("http"))
				{
					if (CloudLoginManager.Instance.MyHeadImg == null)
					{
						CloudLoginManager.Instance.DownLoadHead(headUrl, (head) =>
						{
							CloudLoginManager.Instance.MyHeadImg = head;
						});
					}
				}
				else
				{
					int result = 0;
					if (int.TryParse(headUrl, out result))
					{
						LocalUser.Current.LocalHead = result.ToString();
						DB.SetString("LocalHead", LocalUser.Current.LocalHead);
					}
				}
				// In every non-empty case, LocalHead ends up equal to the cloud HeadUrl, including
				// when it holds a URL.
				LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			}
			// A social head URL kept in DB is passed to SaveHeadImg after every download, whatever
			// HeadUrl held.
			if(DB.HasKey("SocialHeadUrl"))
            {
				CloudLoginManager.Instance.SaveHeadImg(DB.GetString("SocialHeadUrl"));
            }
		}, () =>
		{
            //防止旧数据被抹掉
			string oldHeadUrl = DB.GetString("HeadUrl", string.Empty);
			// The locally stored URL is restored only when the cloud value is empty and the stored
			// value contains "http". A non-empty cloud value is never replaced.
			if(string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.HeadUrl) && oldHeadUrl.Contains("http"))
            {
				CloudLoginManager.Instance.CurrentUser.HeadUrl = oldHeadUrl;
            }
		});

		// Download loads the cloud achievement string into ArchivementManager.
		AddCustomerSyncMethod("Archivements", () =>
		{
			ArchivementManager.Instance.LoadServerData(CloudLoginManager.Instance.CurrentUser.Archivements);
		}, () =>
		{
			//大于或等于才同步
			if (LocalUser.Current.FinishedStageCount >= CloudLoginManager.Instance.CurrentUser.FinishedStageCount)
			{
				CloudLoginManager.Instance.CurrentUser.Archivements = ArchivementManager.Instance.GetArchivementStr();
			}
		});

		// Both directions keep the larger of the local value and the cloud public value. For
		// example, local 8 and cloud 10 give 10 locally, and the cloud stays at 10.
		AddCustomerSyncMethod("Sentiment", () =>
		{
			LocalUser.Current.Sentiment = Math.Max(LocalUser.Current.Sentiment, CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment);
			DB.SetInt("Sentiment", LocalUser.Current.Sentiment);
		}, () =>
		{
			CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment = Math.Max(LocalUser.Current.Sentiment, CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment);
		});

		AddCustomerSyncMethod("TotalStar", () =>
		{
			// The total is recomputed from the star data on both download and upload. Upload then
			// copies the result to the cloud.
			LocalUser.Current.SumStars();
		}, () =>
		{
			LocalUser.Current.SumStars();
			CloudLoginManager.Instance.CurrentUser.TotalStar = LocalUser.Current.TotalStar;
		});
	}

	/// <summary>
	/// Clears the recorded core resource changes and resets both stage pointers to the finished
	/// count. It then reloads items and coins and rebuilds the pet and achievement managers by
	/// clearing their singletons before constructing new ones.
	/// </summary>
	private void Instance_OnRollbackDataFromServer()
    {
		DB.ClearCoreResourceChange();
		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
        LocalUser.Current.CurStageNum = LocalUser.Current.FinishedStageCount;
		GameUserItemManager.Instance.ReloadItemData();
		PaymentManager.GetInstance().ReloadCoins();
		PetManager.Singleton = null;
		new PetManager();
		ArchivementManager.Instance = null;
		new ArchivementManager();
		if(MapController.Instance != null)
        {
			// The map area is moved only outside the normal, challenge and riddle game modes, so a
			// running level is not interrupted.
			var curMapAreaIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
			if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
		GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
		GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
			{
				MapController.Instance.ChangeMapArea(curMapAreaIndex, true);
			}
		}
    }
    #endregion

    /// <summary>
    /// 同步完后
    /// </summary>
    private void Instance_OnDownloadDataToClient()
	{
		// Runs after a download. It marks the tutorial as done up to the finished stage. While the
		// app is still waiting for cloud login, it picks the current stage from the finished
		// count, or from the available count when nothing has been finished.
		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
		if (BaseApplication.BaseSingleton.CurStateEnum == CAppStates.WaitingForLogInCloud)
		{
			if (LocalUser.Current.FinishedStageCount > 0)
			{
				GlobalVars.CurStageNum = LocalUser.Current.FinishedStageCount;
			}
			else
			{
				GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
			}
		}
		//兼容1.3版本，升级1.4的玩家可以直接开启Challenge
		if(LocalUser.Current.StageAvailableCount > 1)
        {
			// Any player past stage 1 gets the starter steps marked as done.
			GlobalVars.FinishAllStarterStep();
		}
		//任务触发0
		MissionManager.Instance.ChangeMission(LocalUser.Current.CurMission);

		// When the download brought newer progress, the gift guide is skipped. Outside the game
		// modes, a running tutorial is ended and both tutorial types are marked finished up to the
		// finished stage. A progress message is then shown, and its OK button moves the map.
		if (CloudLoginManager.Instance.GetNewProgress)
		{
			DB.SetInt("JumpGiftGuide", 1);
			if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
			{
				if (FtueManager.Instance != null)
                {
					//当前处于Map或者其他的场景
					if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
					{
						//在教程中
						FtueManager.Instance.FinishedFtue();
						UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE();
					}
					FtueManager.Instance.SetFtueFinishedStage(FtueType.Game, LocalUser.Current.FinishedStageCount);
					FtueManager.Instance.SetFtueFinishedStage(FtueType.Map, LocalUser.Current.FinishedStageCount);
					FtueManager.Instance.ClearFtue();
				}
			}
			UIWindow uIWindow = UIWindowManager.Singleton.CreateWindow("UIDownloadProgress", UIWindowManager.Anchor.Center, false, true);
			UILabel label = uIWindow.GetChildComponent<UILabel>("MessageLabel");
			label.text = CloudLoginManager.Instance.GetNewProgressMsg;
			uIWindow.AddChildComponentMouseClick("OKBtn", delegate
			{
				if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
				{
					//强制开启下一关，当前地图不在blocker关卡且未通关至最后一关，否则离线时删除Blocker，开启下一关地图
					int availableStage = 0;
					if(!MapController.Instance.IsHeadStopInBlocker()
						&& LocalUser.Current.StageAvailableCount != CapsConfig.TotalStageCount)
                    {
						// For example, with 30 stages finished and 31 available out of 100, and
						// the head not stopped at a blocker, the target is stage 31. If the target
						// exceeds the total, it is clamped to the total and FinishedStageCount is
						// set to the total as well.
						availableStage = LocalUser.Current.FinishedStageCount + 1;
					} else
                    {
						availableStage = LocalUser.Current.StageAvailableCount;
					}
					if(availableStage > CapsConfig.TotalStageCount)
                    {
						availableStage = CapsConfig.TotalStageCount;
						LocalUser.Current.FinishedStageCount = availableStage;
					}
					var mapindex = MapController.Instance.GetMapAreaIndex(availableStage);
					//当前地图位置与服务器不一样，则进行跳转
					if (mapindex != CloudLoginManager.Instance.LocalMapIndex)
					{
						UILoading.ShowLoading(new Action(() =>
						{
							//滚动到当前已完美通关地图
							if(LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount && CapsConfig.TotalStageCount > GlobalVars.LocalTotalStageCount)
                            {
								LocalUser.Current.StageAvailableCount = availableStage;
								LocalUser.Current.NeedMoveHeadToNextStage = 1;
								DB.SetInt("NeedMoveHeadToNextStage", 1);
							}
							MapController.Instance.ChangeMapArea(mapindex, true);
							UILoading.HideLoading();
						}), 5);
					}
					else
					{
						//服务器通关速度与本地进度同步
						if (LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount && CapsConfig.TotalStageCount > GlobalVars.LocalTotalStageCount)
						{
							LocalUser.Current.StageAvailableCount = availableStage;
							LocalUser.Current.NeedMoveHeadToNextStage = 1;
							DB.SetInt("NeedMoveHeadToNextStage", 1);
						}
						MapController.Instance.ChangeMapArea(mapindex, true);
					}
				}
				//关闭当前弹出界面
				LoginState.Instance.ClosePopUpWindow(true, false);
			});
			// The window is registered as the map popup, and the activity manager is told that new
			// progress arrived.
			GlobalVars.SetPopWindowInMap(uIWindow);
			ActivityManager.Singleton.GetNewProgress();
		}
		else
		{
			// Without new progress, the map and head are refreshed only when the flow is neither
			// Map nor the default value.
			if (GlobalVars.CurAppFlow != TAppFlow.Map &&
				GlobalVars.CurAppFlow != default(TAppFlow))
			{
				if (MapController.Instance != null)
				{
					MapController.Instance.RefreshMapStages();
					MapController.Instance.RefreshMyHead();
				}
			}
		}
		#region 每次进游戏弹窗内容
		if (CloudLoginManager.Instance.CurrentUser.Friends.Count(p => p.EnterMode == KiiFriendEnterMode.Invite && p.IsNew) > 0)
		{
		}
		// Each open window that shows friends or blocker data is refreshed with the downloaded
		// data.
		if (UIWindowManager.Singleton.IsVisible<UIStageInfo>())
        {
			UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().RefreshFriendsRank();
		}
		if(UIWindowManager.Singleton.IsVisible<UIRetry>())
        {
			UIWindowManager.Singleton.GetUIWindow<UIRetry>().RefreshFriendsRank();
		}
		if (UIWindowManager.Singleton.IsVisible<UIBlocker>())
        {
			UIWindowManager.Singleton.GetUIWindow<UIBlocker>().RefreshBlocker();
		}
		if(UIWindowManager.Singleton.IsVisible<UIFriendsRequest>())
        {
			UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().RefreshFriends();
        }

		//检查能否开启Challenge
		if(GameEnviroment.Instance.UseChallenge && CloudLoginManager.Instance.CurrentUser.AvailabeStage >= CapsConfig.Instance.OpenChallengeStageNum)
        {
			ChallengeManager.HasOpenChallenge = 1;
			DB.SetInt("HasOpenChallenge", 1);
		}

		//检查是否为黑名单
		if(DB.GetInt("BanClient") > 0)
        {
			UIMessageBox.Show("版本已经过期!", true, () =>
			{
				Application.Quit();
			}, "UIMessageTitle");
        }
		#endregion


		// Achievements and the friends-count mission are re-evaluated against the downloaded data
		// on every download.
		ArchivementManager.Instance.RefreshArchivement();
		MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FriendsCount);
		if (MapController.Instance != null)
		{
			MapController.Instance.RefreshMySocialHead();
		}
		//弹出并显示广播
		NotificationManager.Singleton.PopNotification();

		UIActivityDraw.CheckEnterGame();
		//当天第一次登录时
		if(LocalUser.Current.LoginToServerCountToday == 0)
        {
			CloudLoginManager.Instance.CurrentUser.FriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.SendFriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.Sentiment = CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment;
			CloudStore.Instance.SyncFriendsDatas();

			DB.SetString("HasSetSentiment", "");
			LocalUser.Current.SentimentChance = 3;
			DB.SetInt("SentimentChance", LocalUser.Current.SentimentChance);
			if (ChallengeManager.HasOpenChallenge == 1)
			{
				if (GameEnviroment.Instance.EnableGA)
				{
					GA_Wrapper.AddDesignEvent("Social:TotalFacebookFriendCount", CloudLoginManager.Instance.CurrentUser.Friends.Count(p => !string.IsNullOrEmpty(p.SocialPlateformId)));
				}
				ChallengeManager.RefreshChallengeChance();
				ChallengeManager.PopStartChallenge();
				DB.DeleteKey("SendInvites");
				DB.DeleteKey("HasInvites");
				if (GameEnviroment.Instance.EnableGA)
				{
					GA_Wrapper.AddDesignEvent("ChallengeUI:ShowNoticeToday");
				}
				if(GameEnviroment.Instance.EnableGA)
                {
					if(CloudLoginManager.Instance.CurrentUser.ChallengeDay != null && !string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.ChallengeDay))
                    {
						DateTime date = Convert.ToDateTime(CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_", "-"));
						if((DateTime.Now - date).Days > 3)
                        {
							GA_Wrapper.AddDesignEvent("Challenge:No Challenge For 3Days");
                        }
                    }
                }
			}
			CloudLoginManager.Instance.UploadUserData();
		} else if(LocalUser.Current.LoginToServerCountToday > 1
			&& ChallengeManager.HasOpenChallenge == 1
			&& GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) > 0)
        {
			//刚好在开启Challenge的那一天，服务器更新在下次登录时，本地刷新并弹窗
			ChallengeManager.PopStartChallenge();
		}
		// Runs on every download, whatever branch ran above.
		TimeStageManager.Instance.StartTimeStage();
		CloudLoginManager.Instance.RefreshFriendsNomination();
		ServerFlag.Instance.Dump();
	}

	private void Instance_OnUploadDataToServer()
    {
		// Runs on each upload event, so the friend count in the statistics matches the cloud
		// friend list at upload time.
		LocalUser.Current.GameStatistics.FriendCount = CloudLoginManager.Instance.CurrentUser.Friends.Count;
    }
}
